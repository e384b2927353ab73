/*
 * Carries the gateway's event log as one text string, moved between a single packet attribute and
 * JSON. The log travels as UTF-8 bytes in attribute 0x1800. MapFromAttributs decodes the whole
 * attribute into EventLog, and MapToAttributs encodes EventLog back and tags it as a long
 * character string. The message always reports one item, and on receipt a 0xF000 attribute sets
 * the transaction ID.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.InteropServices;


namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    [DataContract(Name = "uDHSP_GatewayEventLog")]
    public class uDHSP_GatewayEventLog : uDHSP
    {
        public enum eGatewayEventLogAttributes
        {
            ESGIP_GATEWAY_EVENT_LOG = 0x1800,
        }

        /// <summary>
        /// Starts empty when the constructor runs. A JSON-built instance skips this initializer, so
        /// EventLog is null when the JSON lacks it, and MapToAttributs then throws from
        /// UTF8.GetBytes and wraps the error.
        /// </summary>
        private string m_Log = string.Empty;

        [DataMember(Name = "EventLog")]
        public string EventLog
        {
            get { return m_Log; }
            set { m_Log = value; }
        }

        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="eMessageID">The multi-segment message option (eMessageID)</param>
        /// <param name="eWTech">The wireless technology</param>
        public uDHSP_GatewayEventLog(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// The serializer emits UTF-8, which is decoded here with the same encoding.
        /// </summary>
        public string JsonSerialization()
        {
            string jsonString = string.Empty;

            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(ms, this);
                    jsonString = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_GatewayEventLog:JsonSerialization failed: ", e);
            }

            return jsonString;
        }

        /// <summary>
        /// Builds the object without running the constructor or field initializers.
        /// </summary>
        public static uDHSP_GatewayEventLog JsonDeserialization(string jsonString)
        {
            uDHSP_GatewayEventLog objT = null;

            try
            {
                // The buffer is sized to the UTF-8 byte count of the text.
                byte[] ea = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, ea, 0);

                using (MemoryStream ms = new MemoryStream(ea))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_GatewayEventLog));
                    objT = (uDHSP_GatewayEventLog)ser.ReadObject(ms);
                }
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_GatewayEventLog:JsonDeserialization failed: ", e);
            }

            return objT;
        }

        /// <summary>
        /// return class spesific enum type
        /// </summary>
        /// <returns>enum array</returns>
        protected override Array ClassAttributeEnumType()
        {
            // Returns a one-element array holding 0x1800.
            eGatewayEventLogAttributes eType = eGatewayEventLogAttributes.ESGIP_GATEWAY_EVENT_LOG;
            return Enum.GetValues(eType.GetType());
        }

        /// <summary>
        /// The whole log is one item.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            return 1;
        }

        /// <summary>
        /// Map specific attributs from the packet into local data
        /// </summary>
        /// <param name="ID">specific attributs ID (in big endien representation)</param>
        /// <param name="oData">attributs data - as read from packet</param>
        /// <param name="iIndex">Index (for multi packet messages)</param>
        /// <returns>true - if operation succedded, for specific attributs</returns>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            // Returns false for an unknown ID and wraps any exception, such as oData not being a
            // byte array.
            bool blRes = true;
            try
            {
                if (0xF000 == ID)
                {
                    byte[] temp = (byte[])oData;
                    object objData = TransactionID;
                    DeSerialize(ref temp, (int)Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref objData);
                    TransactionID = Convert.ToUInt32(objData);
                }
                else
                {
                    eGatewayEventLogAttributes eRT = (eGatewayEventLogAttributes)ID;
                    switch (eRT)
                    {
                        case eGatewayEventLogAttributes.ESGIP_GATEWAY_EVENT_LOG:
                            {
                                byte[] temp = (byte[])oData;
                                // The entire attribute array is decoded as UTF-8, so any bytes it
                                // carries besides the text end up in the string as well.
                                EventLog = Encoding.UTF8.GetString(temp);
                            }
                            break;
                        default:
                            blRes = false;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                blRes = false;
                throw new Exception("uDHSP_GatewayEventLog:MapFromAttributs failed: ", e);
            }

            return blRes;
        }


        /// <summary>
        /// Map local data into specific attributs 
        /// </summary>
        /// <param name="ID">Attributs ID</param>
        /// <param name="oData">Attributs data</param>
        /// <param name="AType">Attributs type</param>
        /// <param name="iIndex">Absolute attribut index (for configuration usage)</param>
        /// <returns></returns>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            // There is no 0xF000 case, so the transaction ID is not emitted. iIndex is ignored.
            bool blRes = true;
            try
            {
                eGatewayEventLogAttributes eRT = (eGatewayEventLogAttributes)ID;
                switch (eRT)
                {
                    case eGatewayEventLogAttributes.ESGIP_GATEWAY_EVENT_LOG:
                        {
                            // UTF-8 can take several bytes per character, so the attribute can be
                            // longer than EventLog.Length. For example, "é" becomes two bytes.
                            oData = Encoding.UTF8.GetBytes(EventLog);
                            AType = eAttributeTypes.ZCL_LONG_CHAR_STRING_ATTRIBUTE_TYPE;
                        }
                        break;
                    default:
                        blRes = false;
                        break;
                }
            }
            catch (Exception e)
            {
                blRes = false;
                throw new Exception("uDHSP_GatewayEventLog:MapToAttributs failed: ", e);
            }

            return blRes;
        }
    }
}
