/*
 * Holds one lock configuration message: a configuration blob, its timestamp, a CRC32 of the blob,
 * the node ID and the transaction ID, each exchanged as a numbered attribute. SetLockConfig fills
 * the blob, the time and the CRC together from caller data. When a message is built,
 * MapToAttributs hands out each value with its wire type; MapFromAttributs decodes received
 * attribute bytes back into the same fields. The timestamp is stored as a 32-bit ZCL value, and
 * both mapping directions pass through the CfgTimeStamp property, which converts it to and from
 * DateTime. JsonSerialization and JsonDeserialization round-trip the instance through DataContract
 * JSON, which carries only DataMember members; from this class those are the timestamp and the
 * blob.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Class XDHSP_LockConfig.
    /// </summary>
    /// <seealso href="DHSP" />
    [Serializable]
    [DataContract(Name = "XDHSP_LockConfig")]
    public class XDHSP_LockConfig : XDHSP
    {
        /// <summary>
        /// Attribute IDs for this message. TRANS_ID is 0xF000, the same ID that MapFromAttributs
        /// checks before it casts to this enum.
        /// </summary>
        public enum eLockConfigAttributes { ESGIP_LOCK_NODE_ID = 0x1000, ESGIP_LOCK_CONFIG_TIME = 0x1001, ESGIP_LOCK_CONFIG_BLOB_CRC32 = 0x1003,
                                        ESGIP_LOCK_CONFIG_TRANS_ID = 0xF000, ESGIP_LOCK_CONFIG_DATA = 0x1002};

        /// <summary>
        /// The m_ door identifier
        /// </summary>
        ushort m_DoorID; //the index of the door to configure
        /// <summary>
        /// The m_ configuration time stamp
        /// </summary>
        uint m_CfgTimeStamp;
        /// <summary>
        /// The m_ lock configuration data
        /// </summary>
        byte[] m_LockCfgData;
        /// <summary>
        /// The m_ BLOB CRC32
        /// </summary>
        UInt32 m_BlobCRC32;
        /// <summary>
        /// The m_b full programming
        /// </summary>
        bool m_bFullProgramming = true;

        /// <returns>Array.</returns>
        protected override Array ClassAttributeEnumType()
        {
            // The local variable exists only to supply the enum type to Enum.GetValues. GetValues
            // returns a new array, so overwriting its slots below does not touch the enum itself.
            eLockConfigAttributes attribute = eLockConfigAttributes.ESGIP_LOCK_CONFIG_TIME;
            Array atts = Enum.GetValues(attribute.GetType());
            // GetValues would return the values sorted as 0x1000, 0x1001, 0x1002, 0x1003, 0xF000.
            // These writes reorder them to node ID, time, transaction ID, CRC, data, which is
            // 0x1000, 0x1001, 0xF000, 0x1003, 0x1002.
            atts.SetValue(eLockConfigAttributes.ESGIP_LOCK_NODE_ID, 0);
            atts.SetValue(eLockConfigAttributes.ESGIP_LOCK_CONFIG_TIME, 1);
            atts.SetValue(eLockConfigAttributes.ESGIP_LOCK_CONFIG_TRANS_ID, 2);
            atts.SetValue(eLockConfigAttributes.ESGIP_LOCK_CONFIG_BLOB_CRC32, 3);
            atts.SetValue(eLockConfigAttributes.ESGIP_LOCK_CONFIG_DATA, 4);
            return atts;
        }

        /// <summary>
        /// Gets or sets the door identifier.
        /// </summary>
        /// <value>The door identifier.</value>
        public ushort DoorID
        {
            get { return m_DoorID; }
            set { m_DoorID = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [b full programming].
        /// </summary>
        /// <value><c>true</c> if [b full programming]; otherwise, <c>false</c>.</value>
        public bool bFullProgramming
        {
            get { return m_bFullProgramming; }
            set { m_bFullProgramming = value; }
        }

        /// <summary>
        /// Configs the time stamp of the last configuration change request.
        /// </summary>
        /// <value>The configuration time stamp.</value>
        [DataMember(Name = "ConfigTimeStamp")]
        public DateTime CfgTimeStamp
        {
            get
            {
                try
                {
                    // Converts the stored 32-bit ZCL value to DateTime on every read. No DateTime
                    // is kept, so precision is whatever the ZCL form holds.
                    return ConvertToDateTime(m_CfgTimeStamp);
                }
                catch (Exception ex) { throw ex; }
            }
            set
            {
                // Stores only the ZCL form. A value read back is the converted value, which need
                // not equal the DateTime that was assigned.
                m_CfgTimeStamp = ConvertDateTimeToZCL(value);
            }
        }

        /// <summary>
        /// Configs the data.
        /// </summary>
        /// <value>The lock configuration data.</value>
        [DataMember(Name = "ConfigData", EmitDefaultValue = false)]
        public byte[] LockCfgData //blob
        {
            get { return m_LockCfgData; }
            private set { m_LockCfgData = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="XDHSP_LockConfig"/> class.
        /// </summary>
        /// <param name="eMessageID">The e message identifier.</param>
        public XDHSP_LockConfig(eLegacyMessageClass eMessageID)
            : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);

            // Starts with a one-byte zero blob so that LockCfgData and the DATA attribute are
            // non-null before SetLockConfig is called.
            m_LockCfgData = new byte[1];
            m_LockCfgData[0] = 0x00;
        }

        /// <summary>
        /// Initializes the specified e w tech.
        /// </summary>
        /// <param name="eWTech">The e w tech.</param>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Sets the lock configuration.
        /// </summary>
        /// <param name="LockCfgData">The lock configuration data.</param>
        /// <param name="dtCfgTime">The dt configuration time.</param>
        public void SetLockConfig(Byte[] LockCfgData, DateTime dtCfgTime)
        {
            // A null blob is ignored: the previous data, timestamp and CRC all stay as they were.
            if(LockCfgData != null)
            {
                // Copies into a new array, so later changes the caller makes to its array do not
                // alter the stored blob or break the match with its CRC.
                m_LockCfgData = new Byte[LockCfgData.Length];
                LockCfgData.CopyTo(m_LockCfgData, 0);
                CfgTimeStamp = dtCfgTime;
                // The CRC is computed with seed 0 over the stored copy, after the copy is made, so
                // that it describes exactly the bytes MapToAttributs will send.
                m_BlobCRC32 = CRCFirmware32.computeCRC32(0, ref m_LockCfgData);
            }
        }

        /// <summary>
        /// Jsons the serialization.
        /// </summary>
        /// <returns>System.String.</returns>
        /// <exception cref="Exception">XDHSP_LockConfig:JsonSerialization failed.</exception>
        public string JsonSerialization()
        {
            string sJson = string.Empty;
            try
            {
                using (MemoryStream stream1 = new MemoryStream())
                {
                    // Uses the runtime type, so a derived instance is written with its own data
                    // contract.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(GetType());
                    ser.WriteObject(stream1, this);
                    sJson = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception ex) { throw new Exception("XDHSP_LockConfig:JsonSerialization failed: ", ex); }
            return sJson;
        }

        /// <summary>
        /// Jsons the deserialization.
        /// </summary>
        /// <param name="jsonString">The json string.</param>
        /// <returns>XDHSP_LockConfig.</returns>
        /// <exception cref="Exception">XDHSP_LockConfig:JsonDeserialization failed.</exception>
        public static XDHSP_LockConfig JsonDeserialization(string jsonString)
        {
            XDHSP_LockConfig login = null;
            try
            {
                // The buffer is sized from the UTF-8 byte count and then filled from the whole
                // string. A null jsonString throws here, and the exception is wrapped below.
                Byte[] bytes = new Byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, bytes, 0);
                using (MemoryStream stream1 = new MemoryStream(bytes))
                {
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(XDHSP_LockConfig));
                    // DataContractJsonSerializer does not run the constructor, so members missing
                    // from the JSON keep their type defaults: LockCfgData becomes null rather than
                    // the one-byte blob, and bFullProgramming becomes false.
                    login = (XDHSP_LockConfig)ser.ReadObject(stream1);
                }
            }
            catch (Exception ex) { throw new Exception("XDHSP_LockConfig:JsonDeserialization failed: ", ex); }
            return login;
        }

        /// <summary>
        /// Gets the total message item count.
        /// </summary>
        /// <returns>System.Int32.</returns>
        protected override int GetMessageItemCT()
        {
            // The message is built as one item, so MapToAttributs and MapFromAttributs use no item
            // index.
            return 1;
        }

        /// <summary>
        /// Map attributes from build data buffer
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="iIndex"></param>
        /// <returns>bool.</returns>
        /// <exception cref="Exception">XDHSP_LockConfig:MapFromAttributs failed.</exception>
        protected override bool MapFromAttributs(ushort ID, object oData, ushort iIndex)
        {
            bool bReturns = true;
            try
            {
                // The transaction ID is decoded here before any cast to the enum, so this branch
                // handles ID 0xF000 for every message.
                if (0xF000 == ID)
                {
                    byte[] btData = (byte[])oData;
                    object ob = TransactionID;
                    DeSerialize(ref btData, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref ob);
                    TransactionID = Convert.ToUInt32(ob);
                    bReturns = true;
                }
                else
                {
                    // An ID that matches no case falls out of the switch with bReturns still true,
                    // and no field changes.
                    eLockConfigAttributes attribute = (eLockConfigAttributes)ID;

                    switch (attribute)
                    {
                        case eLockConfigAttributes.ESGIP_LOCK_CONFIG_BLOB_CRC32:
                            byte[] btDataU32 = (byte[])oData;
                            object obU32 = m_BlobCRC32;
                            // Marshal.SizeOf on a uint gives 4, so exactly four bytes are decoded
                            // as the received CRC.
                            DeSerialize(ref btDataU32, Marshal.SizeOf(m_BlobCRC32), m_BlobCRC32.GetType(), ref obU32);
                            m_BlobCRC32 = Convert.ToUInt32(obU32);
                            bReturns = true;
                            break;
                        case eLockConfigAttributes.ESGIP_LOCK_CONFIG_TRANS_ID:
                            byte[] btDataU32_T = (byte[])oData;
                            object obU32_T = TransactionID;
                            DeSerialize(ref btDataU32_T, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref obU32_T);
                            TransactionID = Convert.ToUInt32(obU32_T);
                            bReturns = true;
                            break;
                        case eLockConfigAttributes.ESGIP_LOCK_CONFIG_DATA:
                            byte[] btDataBlob = (byte[])oData;
                            // The received blob is copied as it is. The CRC is not recomputed from
                            // it; m_BlobCRC32 changes only through its own attribute.
                            m_LockCfgData = new byte[btDataBlob.Length];
                            btDataBlob.CopyTo(m_LockCfgData, 0);
                            bReturns = true;
                            break;
                        case eLockConfigAttributes.ESGIP_LOCK_CONFIG_TIME:
                            byte[] btDataU32_A = (byte[])oData;
                            UInt32 u32 = (UInt32)0; object ob = u32;
                            // Decodes four bytes into a raw ZCL value and converts it to DateTime.
                            // Assigning CfgTimeStamp then converts it back to ZCL form for
                            // storage.
                            DeSerialize(ref btDataU32_A, Marshal.SizeOf(u32), u32.GetType(), ref ob);
                            u32 = Convert.ToUInt32(ob);
                            CfgTimeStamp = ConvertToDateTime(u32);
                            bReturns = true;
                            break;
                        case eLockConfigAttributes.ESGIP_LOCK_NODE_ID:
                            byte[] btDataU16 = (byte[])oData;
                            ushort u16 = 0x00; object okb = u16;
                            // Two bytes (the size of ushort) are decoded, and the result goes into
                            // the base class's m_NodeID rather than a field of this class.
                            DeSerialize(ref btDataU16, Marshal.SizeOf(u16), u16.GetType(), ref okb);
                            m_NodeID = Convert.ToUInt16(okb);
                            bReturns = true;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                bReturns = false;
                throw new Exception("XDHSP_LockConfig:MapFromAttributs failed: ", ex);
            }
            return bReturns;
        }

        /// <summary>
        /// Map object instance to attributes in build buffer message.
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="AType"></param>
        /// <param name="iIndex"></param>
        /// <returns>bool.</returns>
        /// <exception cref="Exception">XDHSP_LockConfig:MapToAttributs failed.</exception>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, ushort iIndex)
        {
            bool bReturns = false;
            try
            {
                // Each case sets both the value and its wire type, and the two must agree. For
                // example, the node ID is a ushort and goes out as a 16-bit unsigned attribute.
                eLockConfigAttributes attribute = (eLockConfigAttributes)ID;

                switch (attribute)
                {
                    case eLockConfigAttributes.ESGIP_LOCK_NODE_ID:
                        oData = m_NodeID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        bReturns = true;
                        break;
                    case eLockConfigAttributes.ESGIP_LOCK_CONFIG_BLOB_CRC32:
                        oData = m_BlobCRC32;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bReturns = true;
                        break;
                    case eLockConfigAttributes.ESGIP_LOCK_CONFIG_TRANS_ID:
                        oData = TransactionID;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bReturns = true;
                        break;
                    case eLockConfigAttributes.ESGIP_LOCK_CONFIG_DATA:
                        // Hands out the stored array itself, not a copy.
                        oData = m_LockCfgData;
                        AType = eAttributeTypes.EPLEX_CUSTOM_BLOB_ATTRIBUTE_TYPE;
                        bReturns = true;
                        break;
                    case eLockConfigAttributes.ESGIP_LOCK_CONFIG_TIME:
                        // Converts the stored value to DateTime and back, producing the 32-bit ZCL
                        // form that is sent.
                        oData = ConvertDateTimeToZCL(CfgTimeStamp);
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bReturns = true;
                        break;                
                }
            }
            catch (Exception ex)
            {
                bReturns = false;
                throw new Exception("XDHSP_LockConfig:MapToAttributs failed: ", ex);
            }
            // An ID with no case returns false, and oData and AType are left as the caller passed
            // them.
            return bReturns;
        }
    }
}
