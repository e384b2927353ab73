/*
 * Reports a channel scan from one node: its node ID and a byte array of received signal strength
 * values, exchanged with attributes 0x1600 and 0x1601 and with JSON. The RSSI bytes are kept
 * exactly as they arrive and sent back unchanged as an octet string, so the number of readings is
 * simply the array's length. There is one item per message, and on receipt attribute 0xF000
 * updates the transaction ID.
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
    [DataContract(Name = "uDHSP_ChannelScanReport")]
    public class uDHSP_ChannelScanReport : uDHSP
    {
        /// <summary>
        /// IDs handled by both mapping methods. ClassAttributeEnumType returns them in ascending
        /// order.
        /// </summary>
        public enum eChannelScanReportAttributes
        {

            ESGIP_CHANNEL_SCAN_REPORT_NODEID = 0x1600,
            ESGIP_CHANNEL_SCAN_REPORT_RSSI = 0x1601,
        }

        /// <summary>
        /// Null until an RSSI attribute is received or the property is set.
        /// </summary>
        private byte[] m_rssi;


        /// <summary>
        /// return class spesific enum type
        /// </summary>
        /// <returns>enum array</returns>
        protected override Array ClassAttributeEnumType()
        {
           // Only the enum type matters. The result is 0x1600 then 0x1601.
           eChannelScanReportAttributes eType = eChannelScanReportAttributes.ESGIP_CHANNEL_SCAN_REPORT_NODEID;
           return Enum.GetValues(eType.GetType());
       }

        /// <summary>
        /// DataContractJsonSerializer writes a byte array as a JSON array of numbers, one per
        /// reading.
        /// </summary>
        [DataMember(Name = "RSSI")]
        public byte[] RSSI
        {
            get { return m_rssi; }
            set { m_rssi = value; }
        }


        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="eMessageID">The multi-segment message option (eMessageID)</param>
        /// <param name="eWTech">The wireless technology</param>
        public uDHSP_ChannelScanReport(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Uses the runtime type's contract. The UTF-8 output is decoded as UTF-8, and
        /// failures are wrapped with a class-prefixed message.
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
                throw new Exception("uDHSP_ChannelScanReport:JsonSerialization failed: ", e);
            }

            return jsonString;
        }

        /// <summary>
        /// The constructor is skipped, so RSSI is null when the JSON has no RSSI member.
        /// </summary>
        public static uDHSP_ChannelScanReport JsonDeserialization(string jsonString)
        {
            uDHSP_ChannelScanReport objT = null;

            try
            {
                // The buffer is sized to the UTF-8 byte count of the text.
                byte[] ea = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, ea, 0);

                using (MemoryStream ms = new MemoryStream(ea))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_ChannelScanReport));
                    objT = (uDHSP_ChannelScanReport)ser.ReadObject(ms);
                }
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_ChannelScanReport:JsonDeserialization failed: ", e);
            }

            return objT;
        }


        /// <summary>
        /// One scan report per message.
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
            // Returns false for an unknown ID. Exceptions, such as oData not being a byte array,
            // are rethrown wrapped.
            bool blRes = true;
            try
            {
                // 0xF000 is outside the enum and carries the transaction ID. The current value
                // only supplies its size and type to DeSerialize.
                if (0xF000 == ID)
                {
                    byte[] temp = (byte[])oData;
                    object objData = TransactionID;
                    DeSerialize(ref temp, (int)Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref objData);
                    TransactionID = Convert.ToUInt32(objData);
                }
                else
                {
                    // An unknown ID cast to the enum does not throw and reaches the default case.
                    eChannelScanReportAttributes eRT = (eChannelScanReportAttributes)ID;
                    switch (eRT)
                    {
                        case eChannelScanReportAttributes.ESGIP_CHANNEL_SCAN_REPORT_NODEID:
                            {
                                byte[] temp = (byte[])oData;
                                object objData = NodeID;
                                // The NodeID value is passed only for its size and type, and the
                                // result is converted to UInt16.
                                DeSerialize(ref temp, (int)Marshal.SizeOf(NodeID), NodeID.GetType(), ref objData);
                                NodeID = Convert.ToUInt16(objData);
                            }
                            break;

                        case eChannelScanReportAttributes.ESGIP_CHANNEL_SCAN_REPORT_RSSI:
                            {
                                RSSI = new byte[15];
                                // The received array itself becomes RSSI, so its length is
                                // whatever the packet carried.
                                RSSI = (byte[])oData;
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
                throw new Exception("uDHSP_ChannelScanReport:MapFromAttributs failed: ", e);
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
            // There is no 0xF000 case, so the transaction ID is not emitted. iIndex is ignored
            // because there is one item.
            bool blRes = true;
            try
            {
                eChannelScanReportAttributes eRT = (eChannelScanReportAttributes)ID;
                switch (eRT)
                {
                    case eChannelScanReportAttributes.ESGIP_CHANNEL_SCAN_REPORT_NODEID:
                        {
                            oData = NodeID;
                            // Sent as 16-bit unsigned, matching the UInt16 conversion on receipt.
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        }
                        break;
                    case eChannelScanReportAttributes.ESGIP_CHANNEL_SCAN_REPORT_RSSI:
                        {
                            // The same array is sent back as an octet string, and null if nothing
                            // was received or set.
                            oData = RSSI;
                            AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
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
                throw new Exception("uDHSP_ChannelScanReport:MapToAttributs failed: ", e);
            }

            return blRes;
        }
    }
}
