/*
 * Represents a lock request whose kind (clock sync, identify or status) is stored in Request and
 * is signalled on the wire only by which attribute ID is present, with no payload.
 * MapFromAttributs turns a received ID into the request kind, or decodes the transaction ID.
 * MapToAttributs emits only the ID that matches the current Request, plus the transaction ID. JSON
 * helpers convert the object to and from text with DataContractJsonSerializer.
 */
using System;
using System.Linq;
using System.Text;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    [System.Runtime.Serialization.DataContract(Name = "uDHSP_LockRequest")]
    public class uDHSP_LockRequest : uDHSP
    {
        /// <summary>
        /// Attribute IDs on the wire; the three request IDs carry no data, and the CFG timestamp ID
        /// is refused in both directions.
        /// </summary>
        public enum eLockRequestAttributes : int
        {
            ESGIP_LOCK_REQUEST_TIMESYNC_REQUEST = 0xC2,
            ESGIP_LOCK_REQUEST_IDENTIFY = 0xC3,
            ESGIP_LOCK_REQUEST_STATUS = 0xC5,
            ESGIP_LOCK_REQUEST_TRANS_ID = 0xC6,
            ESGIP_LOCK_REQUEST_CFG_TIMESTAMP = 0xC9,
            ESGIP_LOCK_REQUEST_TIMESYNC_NONE = 0,
        }

        /// <summary>
        /// Each request kind takes its attribute ID as its numeric value, so Sync_Clock is 0xC2,
        /// Identify 0xC3 and Status 0xC5.
        /// </summary>
        public enum RequestTypes : int
        {
            Sync_Clock = eLockRequestAttributes.ESGIP_LOCK_REQUEST_TIMESYNC_REQUEST,
            Identify = eLockRequestAttributes.ESGIP_LOCK_REQUEST_IDENTIFY,
            Status = eLockRequestAttributes.ESGIP_LOCK_REQUEST_STATUS,
        }
        /// <summary>
        /// Returns every eLockRequestAttributes value, TIMESYNC_NONE included; the local variable
        /// only supplies the enum type.
        /// </summary>
        protected override System.Array ClassAttributeEnumType()
        {
            uDHSP_LockRequest.eLockRequestAttributes e = uDHSP_LockRequest.eLockRequestAttributes.ESGIP_LOCK_REQUEST_TIMESYNC_NONE;

            return Enum.GetValues(e.GetType());
        }


        /// <summary>
        /// Defaults to a clock sync, so a new instance asks for a time sync unless Request is
        /// changed.
        /// </summary>
        private RequestTypes m_request = RequestTypes.Sync_Clock;



        /// <summary>
        /// No EmitDefaultValue setting, so the request kind is always written to JSON under
        /// LockRequestType.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "LockRequestType")]
        public RequestTypes Request
        {
            get { return m_request; }
            set { m_request = value; }
        }

        



        public uDHSP_LockRequest(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            this.Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }
        /// <summary>
        /// Writes this object as JSON text in UTF-8; any failure is rethrown wrapped around the
        /// original exception.
        /// </summary>
        public string JsonSerialization()
        {
            string sJSonString = string.Empty;
            try
            {
                using (var stream = new System.IO.MemoryStream())
                {

                    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(this.GetType());
                    serializer.WriteObject(stream, this);
                    sJSonString = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }


            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_LockRequest:JsonSerialization failed", ex);

            }
            return sJSonString;

        }
        /// <summary>
        /// Parses JSON text encoded as UTF-8 into a new instance; a null or malformed string
        /// surfaces as the wrapped exception.
        /// </summary>
        public static uDHSP_LockRequest JsonDeserialization(string jsonString)
        {
            uDHSP_LockRequest js = null;
            try
            {
                // we create a byte array because the serializer requires it
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(jsonString);
                // we create the serializer and we call to read object
                using (var stream = new System.IO.MemoryStream(byteArray))
                {
                    var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(uDHSP_LockRequest));
                    js = (uDHSP_LockRequest)serializer.ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_LockRequest:JsonDeserialization failed: ", ex);

            }
            return js;
        }
        /// <summary>
        /// One item per message.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            return 1;
        }
        /// <summary>
        /// Receiving one of the three request IDs only sets Request, so when several are mapped one
        /// after another, the last one wins. The transaction-ID attribute is decoded into
        /// TransactionID. Unknown IDs, CFG timestamp included, return false, and failures are
        /// rethrown wrapped.
        /// </summary>
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            bool status = true;
            try
            {
                eLockRequestAttributes eAttrib = (eLockRequestAttributes)ID;


                switch (eAttrib)
                {
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_TIMESYNC_REQUEST:
                        {
                            Request = RequestTypes.Sync_Clock;
                        }
                        break;
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_IDENTIFY:
                        {
                            Request = RequestTypes.Identify;
                        }
                        break;
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_STATUS:
                        {
                            Request = RequestTypes.Status;
                        }
                        break;
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_TRANS_ID:
                        {
                            Byte[] bData = (Byte[])oData;
                            object tValue = this.TransactionID;
                            // The size and type of TransactionID itself tell DeSerialize how many
                            // bytes to read and what value to build.
                            uDHSP.DeSerialize(ref bData, System.Runtime.InteropServices.Marshal.SizeOf(this.TransactionID), this.TransactionID.GetType(), ref tValue);
                            this.TransactionID = Convert.ToUInt32(tValue);
                        }
                        break;
                    default:
                        {
                            status = false;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                status = false;
                throw new Exception("uDHSP_LockRequest:MapFromAttributs failed: ", ex);

            }
            return status;
        }

        /// <summary>
        /// Emits a request ID only when it matches Request, with a null value and the no-data type;
        /// a Status request therefore answers ID 0xC5 with true and 0xC2 or 0xC3 with false. The
        /// transaction ID is always sent as a 32-bit unsigned value, and the CFG timestamp or any
        /// other ID returns false.
        /// </summary>
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            bool status = true;
            try
            {
                eLockRequestAttributes eAttrib = (eLockRequestAttributes)ID;


                switch (eAttrib)
                {
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_TIMESYNC_REQUEST:
                        {
                            if (Request == RequestTypes.Sync_Clock)
                            {
                                oData = null;
                                AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            }
                            else
                                status = false;
                        }
                        break;
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_IDENTIFY:
                        {
                            if (Request == RequestTypes.Identify)
                            {
                                oData = null;
                                AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            }
                            else
                                status = false;
                        }
                        break;
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_STATUS:
                        {
                            if (Request == RequestTypes.Status)
                            {
                                oData = null;
                                AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            }
                            else
                                status = false;
                        }
                        break;
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_TRANS_ID:
                        {
                            oData = this.TransactionID;
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;

                        }
                        break;
                    case eLockRequestAttributes.ESGIP_LOCK_REQUEST_CFG_TIMESTAMP:
                        {
                            status = false;
                        }
                        break;
                    default:
                        {
                            status = false;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                status = false;
                throw new Exception("uDHSP_LockRequest:MapToAttributs failed: ", ex);

            }
            return status;
        }




    }

}
