/*
 * Holds one node's over-the-air file transfer progress, a node ID and a percent-done byte, and
 * converts it between packet attributes and JSON. The overrides give the base type uDHSP the
 * attribute IDs 0x1700 and 0x1701, a fixed count of one item, and a conversion for one attribute
 * per call in each direction. The transaction ID is read from attribute 0xF000 on receipt but is
 * never written back. JsonSerialization and JsonDeserialization round-trip the data-contract
 * members as text.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    [DataContract(Name = "uDHSP_OTAFileTransferStatus")]
    public class uDHSP_OTAFileTransferStatus : uDHSP
    {
        /// <summary>
        /// Attribute IDs of this message. ClassAttributeEnumType returns all of them, and each one
        /// needs a case in both mapping methods.
        /// </summary>
        public enum eOTAFileTransferStatusAttributes
        {
            ESGIP_OTA_FILE_TRANSFER_STATUS_NODE_ID      = 0x1700,
            ESGIP_OTA_FILE_TRANSFER_STATUS_PERCENT_DONE = 0x1701,
        }

        /// <summary>
        /// Percent complete as one unsigned byte. Nothing here limits it to 100, so any value from
        /// 0 to 255 passes through.
        /// </summary>
        private byte m_PercentDone = 0;

        [DataMember(Name = "PercentDone")]
        public byte PercentDone
        {
            get { return m_PercentDone; }
            set { m_PercentDone = value; }
        }


        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="eMessageID">The multi-segment message option (eMessageID)</param>
        /// <param name="eWTech">The wireless technology</param>
        public uDHSP_OTAFileTransferStatus(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Serializes for the runtime type, so a derived instance would use its own contract. The
        /// serializer writes UTF-8 bytes, and these are turned into a string with the same encoding.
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
                throw new Exception("uDHSP_OTAFileTransferStatus:JsonSerialization failed: ", e);
            }

            return jsonString;
        }

        /// <summary>
        /// The serializer builds the result without running the constructor, so Init and the field
        /// initializers are skipped. Members missing from the JSON keep their type defaults.
        /// </summary>
        public static uDHSP_OTAFileTransferStatus JsonDeserialization(string jsonString)
        {
            uDHSP_OTAFileTransferStatus objT = null;

            try
            {
                // The buffer is sized to the UTF-8 byte count of the text.
                byte[] ea = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, ea, 0);

                using (MemoryStream ms = new MemoryStream(ea))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_OTAFileTransferStatus));
                    objT = (uDHSP_OTAFileTransferStatus)ser.ReadObject(ms);
                }
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_OTAFileTransferStatus:JsonDeserialization failed: ", e);
            }

            return objT;
        }

        /// <summary>
        /// return class spesific enum type
        /// </summary>
        /// <returns>enum array</returns>
        protected override Array ClassAttributeEnumType()
        {
           // Only the enum type of this member matters. GetValues returns every member in
           // ascending order, here 0x1700 then 0x1701.
           eOTAFileTransferStatusAttributes eType = eOTAFileTransferStatusAttributes.ESGIP_OTA_FILE_TRANSFER_STATUS_NODE_ID;
           return Enum.GetValues(eType.GetType());
       }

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
            // Returns false for an ID that matches no case. Any exception, such as oData not being
            // a byte array, is rethrown wrapped with the original as inner exception, so a failure
            // never shows up as a plain false.
            bool blRes = true;
            try
            {
                // 0xF000 is not an enum member, so it is checked before the cast. The current
                // TransactionID is passed only so DeSerialize gets its marshalled size and type,
                // and the result is converted back to UInt32.
                if (0xF000 == ID)
                {
                    byte[] temp = (byte[])oData;
                    object objData = TransactionID;
                    DeSerialize(ref temp, (int)Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref objData);
                    TransactionID = Convert.ToUInt32(objData);
                }
                else
                {                                        
                    // Casting an unknown ushort to the enum does not throw; the value simply falls
                    // to the default case.
                    eOTAFileTransferStatusAttributes eRT = (eOTAFileTransferStatusAttributes)ID;
                    switch (eRT)
                    {                        
                        case eOTAFileTransferStatusAttributes.ESGIP_OTA_FILE_TRANSFER_STATUS_NODE_ID:
                            {
                                byte[] temp = (byte[])oData;
                                object objData = NodeID;
                                DeSerialize(ref temp, (int)Marshal.SizeOf(NodeID), NodeID.GetType(), ref objData);
                                NodeID = Convert.ToUInt16(objData);
                            }
                            break;

                        case eOTAFileTransferStatusAttributes.ESGIP_OTA_FILE_TRANSFER_STATUS_PERCENT_DONE:
                            {
                                byte[] temp = (byte[])oData;
                                // PercentDone is a byte, so Marshal.SizeOf reports 1 and
                                // DeSerialize is told to take a single byte.
                                object objData = PercentDone;
                                DeSerialize(ref temp, (int)Marshal.SizeOf(PercentDone), PercentDone.GetType(), ref objData);
                                PercentDone = Convert.ToByte(objData);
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
                throw new Exception("uDHSP_OTAFileTransferStatus:MapFromAttributs failed: ", e);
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
            // There is no 0xF000 case, so the transaction ID is never emitted here and that ID
            // returns false. iIndex is ignored because the message holds one item.
            bool blRes = true;
            try
            {
               eOTAFileTransferStatusAttributes eRT = (eOTAFileTransferStatusAttributes)ID;
               switch (eRT)
               {
                   case eOTAFileTransferStatusAttributes.ESGIP_OTA_FILE_TRANSFER_STATUS_NODE_ID:
                       {
                           oData = NodeID;
                           // Sent as 16-bit unsigned, matching the UInt16 conversion on receipt.
                           AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                       }
                       break;
                   case eOTAFileTransferStatusAttributes.ESGIP_OTA_FILE_TRANSFER_STATUS_PERCENT_DONE:
                       {
                           oData = PercentDone;
                           AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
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
                throw new Exception("uDHSP_OTAFileTransferStatus:MapToAttributs failed: ", e);
            }

            return blRes;
        }
    }
}
