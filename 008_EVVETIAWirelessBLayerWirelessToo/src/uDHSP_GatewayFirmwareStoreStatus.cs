/*
 * Collects the firmware images that a gateway reports as stored, each one a product family ID, a
 * firmware ID and version bytes, and converts them between packet attributes and JSON. Received
 * attributes land in three scalar properties that act as a working record. MapFromAttributs copies
 * that record into FirmwareList whenever the index is a multiple of three, and skips any
 * family/firmware pair already listed. When sending, MapToAttributs first loads list entry iIndex
 * into the scalars and then picks the requested field. Only FirmwareList is a data member, so the
 * JSON carries the list and not the working record.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;


namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    [DataContract(Name = "uDHSP_GatewayFirmwareStoreStatus")]
    public class uDHSP_GatewayFirmwareStoreStatus : uDHSP
    {
        /// <summary>
        /// The three fields of one firmware entry. Each entry takes three consecutive attribute
        /// indexes on receipt.
        /// </summary>
        public enum eGatewayFirmwareStoreStatusAttributes
        {
            ProductFamilyID = 0x1400,
            FirmwareID = 0x1401,
            FirmwareVersion = 0x1402,
        }

        /// <summary>
        /// One stored-firmware entry and the JSON element of FirmwareStoreInfoList. AddToList puts
        /// the working record's version array reference into it without copying the bytes.
        /// </summary>
        [Serializable]
        [DataContract(Name = "FirmwareStoreInfo")]
        public class FirmwareStoreInfo
        {
            private ushort m_ProductFamilyID;

            [DataMember(Name = "ProductFamilyID")]
            public ushort ProductFamilyID
            {
                get { return m_ProductFamilyID; }
                set { m_ProductFamilyID = value; }
            }

            private ushort m_FirmwareID;

            [DataMember(Name = "FirmwareID")]
            public ushort FirmwareID
            {
                get { return m_FirmwareID; }
                set { m_FirmwareID = value; }
            }

            private byte[] m_FirmwareVersion;

            [DataMember(Name = "FirmwareVersion")]
            public byte[] FirmwareVersion
            {
                get { return m_FirmwareVersion; }
                set { m_FirmwareVersion = value; }
            }
        }

        /// <summary>
        /// The constructor creates this list. After JSON deserialization it holds whatever
        /// FirmwareStoreInfoList contained, and it is null if that member was absent, which is why
        /// the methods below test for null.
        /// </summary>
        private List<FirmwareStoreInfo> m_FirmwareStoreList;

        /// <summary>
        /// Working record. These scalars hold the entry being assembled on receipt or the entry
        /// being written on send, and they are not serialized.
        /// </summary>
        private ushort m_ProductFamilyID = 0;
        public ushort ProductFamilyID
        {
            get { return m_ProductFamilyID; }
            set { m_ProductFamilyID = value; }
        }

        private ushort m_FirmwareID = 0;
        public ushort FirmwareID
        {
            get { return m_FirmwareID; }
            set { m_FirmwareID = value; }
        }

        private byte[] m_FirmwareVersion = null;
        public byte[] FirmwareVersion
        {
            get { return m_FirmwareVersion; }
            set { m_FirmwareVersion = value; }
        }

        

        [DataMember(Name = "FirmwareStoreInfoList")]
        public List<FirmwareStoreInfo> FirmwareList
        {
            get { return m_FirmwareStoreList; }
            set { this.m_FirmwareStoreList = value; }
        }


        /// <summary>
        /// Basic constructor
        /// </summary>
        /// <param name="eMessageID">The multi-segment message option (eMessageID)</param>
        /// <param name="eWTech">The wireless technology</param>
        public uDHSP_GatewayFirmwareStoreStatus(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
            // The list is created after Init, so it exists before any attribute is mapped.
            m_FirmwareStoreList = new List<FirmwareStoreInfo>();
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// The serializer writes UTF-8, which is decoded with the same encoding. Any failure is
        /// wrapped with a class-prefixed message.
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
                throw new Exception("uDHSP_GatewayFirmwareStoreStatus:JsonSerialization failed: ", e);
            }

            return jsonString;
        }

        /// <summary>
        /// The constructor does not run, so the list is only as present as FirmwareStoreInfoList in
        /// the JSON.
        /// </summary>
        public static uDHSP_GatewayFirmwareStoreStatus JsonDeserialization(string jsonString)
        {
            uDHSP_GatewayFirmwareStoreStatus objT = null;

            try
            {
                // The buffer is sized to the UTF-8 byte count of the text.
                byte[] ea = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, ea, 0);

                using (MemoryStream ms = new MemoryStream(ea))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_GatewayFirmwareStoreStatus));
                    objT = (uDHSP_GatewayFirmwareStoreStatus)ser.ReadObject(ms);
                }
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_GatewayFirmwareStoreStatus:JsonDeserialization failed: ", e);
            }

            return objT;
        }

        /// <summary>
        /// return class spesific enum type
        /// </summary>
        /// <returns>enum array</returns>
        protected override Array ClassAttributeEnumType()
        {
            // Only the enum type matters. The result is 0x1400, 0x1401, 0x1402.
            eGatewayFirmwareStoreStatusAttributes eType = eGatewayFirmwareStoreStatusAttributes.FirmwareID;
            return Enum.GetValues(eType.GetType());
        }


        /// <summary>
        /// Snapshots the working record into a new entry and appends it unless an entry with the
        /// same firmware ID and product family ID already exists. Version bytes are not compared.
        /// Example: with (family 2, firmware 7) listed, a record (2, 7) with any version is
        /// dropped, while (2, 8) is added. A null list makes Add throw, and the exception is
        /// wrapped.
        /// </summary>
        private void AddToList()
        {
            try
            {
                FirmwareStoreInfo i = new FirmwareStoreInfo();
                i.ProductFamilyID = ProductFamilyID;
                i.FirmwareID = FirmwareID;
                i.FirmwareVersion = FirmwareVersion;

                if (!FirmwareExistInList())
                {
                    this.m_FirmwareStoreList.Add(i);
                    return;
                }

                return;
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_GatewayFirmwareStoreStatus:AddToList2 failed:", e);
            }
        }


        /// <summary>
        /// Static, so shared by every instance. FirmwareExistInList sets them just before List.Find
        /// calls IsEqualLock, which takes only the entry and reads its match key from here.
        /// </summary>
        static ushort CurrentFirmwareID;
        static ushort CurrentProductFamilyID;
        private static bool IsEqualLock(FirmwareStoreInfo obj)
        {
            if ((obj.FirmwareID == CurrentFirmwareID) &&
                (obj.ProductFamilyID == CurrentProductFamilyID))
                return true;
            return false;
        }


        /// <summary>
        /// True only when the list is non-null and holds an entry whose firmware ID and product
        /// family ID both equal the working record's.
        /// </summary>
        private bool FirmwareExistInList()
        {
            bool bFirmwareExistInList = false;
            CurrentFirmwareID = FirmwareID;
            CurrentProductFamilyID = ProductFamilyID;

            if (m_FirmwareStoreList != null)
            {
                if (m_FirmwareStoreList.Find(IsEqualLock) != null)
                    bFirmwareExistInList = true;
            }
            return bFirmwareExistInList;
        }

        /// <summary>
        /// Item count for the base type: the number of stored entries, 0 for an empty list and 1
        /// when the list is null.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            if (this.m_FirmwareStoreList != null)
                return this.m_FirmwareStoreList.Count;
            else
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
            // Returns false for an unknown ID, and any exception is rethrown wrapped. An attribute
            // updates one scalar, and the index check below may then commit the record to the
            // list.
            bool blRes = true;
            try
            {
                // The transaction ID is checked before the enum cast and skips the list update
                // below.
                if (0xF000 == ID)
                {
                    byte[] temp = (byte[])oData;
                    object objData = TransactionID;
                    DeSerialize(ref temp, (int)Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref objData);
                    TransactionID = Convert.ToUInt32(objData);
                }
                else
                {
                    eGatewayFirmwareStoreStatusAttributes eRT = (eGatewayFirmwareStoreStatusAttributes)ID;
                    switch (eRT)
                    {
                        case eGatewayFirmwareStoreStatusAttributes.ProductFamilyID:
                            {
                                byte[] temp = (byte[])oData;
                                object objData = ProductFamilyID;
                                DeSerialize(ref temp, (int)Marshal.SizeOf(ProductFamilyID), ProductFamilyID.GetType(), ref objData);
                                ProductFamilyID = Convert.ToUInt16(objData);
                            }
                            break;
                        case eGatewayFirmwareStoreStatusAttributes.FirmwareID:
                            {
                                byte[] temp = (byte[])oData;
                                object objData = FirmwareID;
                                DeSerialize(ref temp, (int)Marshal.SizeOf(FirmwareID), FirmwareID.GetType(), ref objData);
                                FirmwareID = Convert.ToUInt16(objData);
                            }
                            break;
                        case eGatewayFirmwareStoreStatusAttributes.FirmwareVersion:
                            {
                                // The version keeps the received array itself, so its length is
                                // whatever the packet carried.
                                FirmwareVersion = new byte[4];
                                FirmwareVersion = (byte[])oData;
                            }
                            break;
                        default:
                            blRes = false;
                            break;
                    }
                    // Runs after every non-0xF000 attribute, even one that reached the default
                    // case. Indexes 0, 3, 6 and so on trigger AddToList, while 1, 2, 4 and 5 do
                    // not. The snapshot takes whatever the three scalars hold at that moment,
                    // including values left from earlier attributes.
                    if ((iIndex % 3) == 0)
                        AddToList();
                }
            }
            catch (Exception e)
            {
                blRes = false;
                throw new Exception("uDHSP_GatewayFirmwareStoreStatus:MapFromAttributs failed: ", e);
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
            // Unknown IDs, including 0xF000, return false. Exceptions are rethrown wrapped.
            bool blRes = true;
            try
            {
                // If iIndex names an existing entry, that entry becomes the working record.
                // Otherwise the scalars keep what they last held. Example: with two entries,
                // iIndex 1 sends the second entry, and iIndex 2 repeats the values left by the
                // previous call.
                if ((this.m_FirmwareStoreList != null) &&
                    (this.m_FirmwareStoreList.Count > iIndex))
                {
                    FirmwareStoreInfo i = m_FirmwareStoreList[iIndex];
                    ProductFamilyID = i.ProductFamilyID;
                    FirmwareID = i.FirmwareID;
                    FirmwareVersion = i.FirmwareVersion;
                }
                eGatewayFirmwareStoreStatusAttributes eRT = (eGatewayFirmwareStoreStatusAttributes)ID;
                switch (eRT)
                {
                    case eGatewayFirmwareStoreStatusAttributes.ProductFamilyID:
                        {
                            oData = ProductFamilyID;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        }
                        break;
                    case eGatewayFirmwareStoreStatusAttributes.FirmwareID:
                        {
                            oData = FirmwareID;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        }
                        break;
                    case eGatewayFirmwareStoreStatusAttributes.FirmwareVersion:
                        {
                            // Sent as an octet string, and null if no version was ever set.
                            oData = FirmwareVersion;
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
                throw new Exception("uDHSP_GatewayFirmwareStoreStatus:MapToAttributs failed: ", e);
            }

            return blRes;
        }

    }
}
