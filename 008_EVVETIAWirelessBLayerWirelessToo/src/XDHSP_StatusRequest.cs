using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// A class for the XDHSP multi-segment commands (Based on Z-Wave and possibly other
    /// wireless technologies). This specific class will be used for all three device
    /// status requests - gateway,router and locks.
    /// </summary>
    [Serializable]
    [DataContract(Name = "XDHSP_StatusRequest")]
    public class XDHSP_StatusRequest : XDHSP
    {
        public enum eStatusRequestAttributes : int
        {
            /// <summary>
            /// Request to switch the gateway or router devices identify indicator
            /// light On/Off. If applicable (matching masked input) this will turn
            /// on the indicator (IND_1 or IND_2 ) light for 3 seconds.
            /// </summary>
            ESGIP_REQUEST_IDENTIFY = 0x300,
            /// <summary>
            /// Request for gateway, router, or lock status. The request can be masked
            /// off that returns desired wireless attributes for input masked device. Devices
            /// are defined by eRequestTypeMasks
            /// </summary>
            ESGIP_REQUEST_STATUS,
            /// <summary>
            /// Request current wireless rssi values
            /// </summary>
            ESGIP_REQUEST_RSSI,
            /// <summary>
            /// Request for all gateway, router, and locking hardware status
            /// </summary>
            ESGIP_REQUEST_STATUS_ALL,
            /// <summary>
            /// Request to set the network in join mode to allow a new device to
            /// join/bind with the network.
            /// </summary>
            ESGIP_REQUEST_LOCK_PROG_READY,
            /// <summary>
            /// No request set.
            /// </summary>
            ESGIP_REQUEST_STATUS_NONE = 0
        };

        public enum eRequestTypeMasks : int
        {
            /// <summary>
            /// No request type set
            /// </summary>
            ESGIP_REQUEST_NONE,
            /// <summary>
            /// Gateway network status request or permit join signal.
            /// </summary>
            ESGIP_REQUEST_GATEWAY,
            /// <summary>
            /// Router network status request or permit join signal.
            /// </summary>
            ESGIP_REQUEST_ROUTERS,
            /// <summary>
            /// Request or locks status request or permit join signal.
            /// </summary>
            ESGIP_REQUEST_LOCKS = 4,
            /// <summary>
            ///  Requesting all network information.
            /// </summary>
            ESGIP_REQUEST_ALL = 7
        };

        #region Helper Methods
        private void MapOnWhichDevice(object oData)
        {
            byte[] data = (byte[])oData;
            Byte temp = 0;
            object obj = temp;
            DeSerialize(
                ref data,
                1,
                obj.GetType(),
                ref obj);
            temp = Convert.ToByte(obj);
            SelectedDevices = (eRequestTypeMasks)temp;
        }
        #endregion

        #region Class Overrides
        protected override System.Array ClassAttributeEnumType()
        {
            eStatusRequestAttributes attributes = eStatusRequestAttributes.ESGIP_REQUEST_STATUS_ALL;
            return Enum.GetValues(attributes.GetType());
        }
        #endregion

        #region Properties
        [DataMember (Name = "RequestType")]
        public eRequestTypeMasks SelectedDevices 
        { 
            get => m_eRequestTypeMasks;
            set => m_eRequestTypeMasks = value; 
        }
        [DataMember(Name = "StatusRequest")]
        public eStatusRequestAttributes SelectedRequest 
        { 
            get => m_TypeOfRequest;
            set => m_TypeOfRequest = value;
        }
        #endregion

        eStatusRequestAttributes m_TypeOfRequest;
        eRequestTypeMasks m_eRequestTypeMasks;

        /// <summary>
        /// Call base constructor.
        /// </summary>
        /// <param name="eMessageID">XDHSP message ID.</param>
        public XDHSP_StatusRequest(eLegacyMessageClass eMessageID)
            : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);
        }

        /// <summary>
        /// Initialize - Protected method to allow for overriding via stacks or the dependency injection
        /// pattern. This method gets called from the constructor.
        /// </summary>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            m_TypeOfRequest = eStatusRequestAttributes.ESGIP_REQUEST_STATUS_NONE;
            m_eRequestTypeMasks = eRequestTypeMasks.ESGIP_REQUEST_NONE;
        }
        /// <summary>
        /// Serialize our object to a Json string
        /// </summary>
        /// <returns></returns>
        public string JsonSerialization()
        {
            string jsonString = string.Empty;
            try
            {
                using (System.IO.MemoryStream stream1 = new System.IO.MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    jsonString = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception e)
            {
                throw new Exception("XDHSP_StatusRequest:JsonSerialization failed: ", e);
            }
            return jsonString;
        }
        /// <summary>
        /// Deserialize a Json string
        /// </summary>
        public static XDHSP_StatusRequest JsonDeserialization(string jsonString)
        {
            XDHSP_StatusRequest pidPackage = null;
            try
            {
                byte[] bytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(
                jsonString, 0, jsonString.Length, bytes, 0);
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
                {
                    pidPackage = (XDHSP_StatusRequest)
                    new DataContractJsonSerializer(typeof(XDHSP_StatusRequest)).
                    ReadObject(ms);
                }
            }
            catch (Exception e)
            {
                throw new Exception("XDHSP_StatusRequest:JsonDeserialization failed: ", e);
            }
            return pidPackage;
        }
        /// <summary>
        /// Possible method to eventually use for error checking.
        /// </summary>
        /// <returns></returns>
        protected override int GetMessageItemCT()
        {
            return 1;
        }


        #region DeSerialization
        /// <summary>
        /// MapFromAttributs - Primarily used by DerSerialize.
        /// 
        /// Map message attribute to actual object.
        /// </summary>
        /// <param name="ID">A message attribute identifier (ie. 0xf001 or 0xf002).</param>
        /// <param name="oData">A byte array of attribute values.</param>
        /// <param name="iIndex">GroupID index or PanID index.</param>
        /// <returns>True on success, else false.</returns>
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            bool bStatus = true;

            try
            {
                if ((0xf000) == ID)
                {
                    byte[] data = (byte[])oData;
                    object obj = TransactionID;
                    DeSerialize(
                        ref data,
                        Marshal.SizeOf<UInt32>(TransactionID),
                        obj.GetType(),
                        ref obj);
                    TransactionID = Convert.ToUInt32(obj);
                    bStatus = true;
                }
                else
                {
                    switch ((eStatusRequestAttributes)ID)
                    {
                        case eStatusRequestAttributes.ESGIP_REQUEST_IDENTIFY:
                            {
                                SelectedRequest = eStatusRequestAttributes.ESGIP_REQUEST_IDENTIFY;
                                MapOnWhichDevice(oData);
                                break;
                            }
                        case eStatusRequestAttributes.ESGIP_REQUEST_STATUS:
                            {
                                SelectedRequest = eStatusRequestAttributes.ESGIP_REQUEST_STATUS;
                                MapOnWhichDevice(oData);
                                break;
                            }
                        case eStatusRequestAttributes.ESGIP_REQUEST_RSSI:
                            {
                                SelectedRequest = eStatusRequestAttributes.ESGIP_REQUEST_RSSI;
                                break;
                            }
                        case eStatusRequestAttributes.ESGIP_REQUEST_LOCK_PROG_READY:
                            {
                                SelectedRequest = eStatusRequestAttributes.ESGIP_REQUEST_LOCK_PROG_READY;
                                break;
                            }
                        case eStatusRequestAttributes.ESGIP_REQUEST_STATUS_ALL:
                            SelectedRequest = eStatusRequestAttributes.ESGIP_REQUEST_STATUS_ALL;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                bStatus = false;
                throw new Exception("XDHSP_StatusRequest:MapFromAttributs failed: ", e);
            }

            return bStatus;
        }
        #endregion DeSerialization

        #region Serialization
        /// <summary>
        /// MapToAttributs - Primarily used by Serialization.
        /// 
        /// Map object data to XDHSP message attributes.
        /// </summary>
        /// <param name="ID">A message attribute identifier (ie. 0xf001 or 0xf002).</param>
        /// <param name="oData">An object to be assigned the attribute values.</param>
        /// <param name="iIndex">GroupID index or PanID index.</param>
        /// <returns>True on success, else false.</returns>
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            bool bStatus = true;

            try
            {
                if (ID == (int)SelectedRequest)
                {
                    eStatusRequestAttributes eReq = SelectedRequest;
                    switch (eReq)
                    {
                        case eStatusRequestAttributes.ESGIP_REQUEST_IDENTIFY:
                            AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE;
                            byte Ret = (byte)SelectedDevices;
                            oData = Ret;
                            break;
                        case eStatusRequestAttributes.ESGIP_REQUEST_STATUS:
                            AType = eAttributeTypes.ZCL_BITMAP8_ATTRIBUTE_TYPE;
                            Byte Temp = (Byte)SelectedDevices;
                            oData = Temp;
                            break;
                        case eStatusRequestAttributes.ESGIP_REQUEST_RSSI:
                            oData = null;
                            AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            break;
                        case eStatusRequestAttributes.ESGIP_REQUEST_STATUS_ALL:
                            oData = null;
                            AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            break;
                        case eStatusRequestAttributes.ESGIP_REQUEST_LOCK_PROG_READY:
                            oData = null;
                            AType = eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE;
                            break;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                bStatus = false;
                throw new Exception("XDHSP_StatusRequest:MapToAttributs failed: ", e);
            }

            return bStatus;
        }
        #endregion Serialization
    }
}
