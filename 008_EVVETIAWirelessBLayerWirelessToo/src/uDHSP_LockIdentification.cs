/*
 * Decodes a received buffer of attribute records into the lock's typed identification properties,
 * and gives each property back as a value plus attribute type when encoding. Deserialize walks the
 * buffer record by record, checks a CRC32 record (id 0xF001) against the bytes before it, and
 * passes every other record to MapFromAttributs. MapToAttributs reads the same properties in the
 * other direction. JsonSerialization and JsonDeserialization carry those properties as JSON, and
 * CopyToBase copies same-named writable properties in from another uDHSP by reflection. All these
 * paths share the backing fields below: Deserialize, JSON reading and CopyToBase fill them, while
 * MapToAttributs and JSON writing read them.
 */
using System;
using System.IO ;
using System.Linq;
using System.Runtime.Serialization.Json ;
using System.Runtime.InteropServices ;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Text;
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Only members marked DataMember take part in the JSON conversion below, and every one of them
    /// sets EmitDefaultValue=false.
    /// </summary>
    [Serializable]
    [DataContract(Name = "uDHSP_LockIdentification")]
    public  class uDHSP_LockIdentification : uDHSP
    {
        /// <summary>
        /// Convert the attribute enumeration to an array.
        /// </summary>
        /// <returns></returns>
        protected override Array ClassAttributeEnumType()
        {
            // Only the enum's type matters here. The chosen member just supplies val.GetType(), so
            // the returned array holds all thirteen values of eLockIdentificationAttributes, 0
            // through 12.
            eLockIdentificationAttributes val = eLockIdentificationAttributes.ESGIP_LOCK_ID_AVR_VER;
            return Enum.GetValues(val.GetType());
        }

        /// <summary>
        /// These are the attribute ids on the wire. MapFromAttributs and MapToAttributs cast the
        /// received ushort id straight to this enum, so each member's implicit value, counting up
        /// from 0, is its id. Inserting or reordering a member shifts every later id.
        /// </summary>
        public enum eLockIdentificationAttributes : int
        {
            ESGIP_LOCK_ID_LOCK_ID = 0,
            ESGIP_LOCK_ID_PRODUCT_STR,
            ESGIP_LOCK_ID_LOCK_FW_VER,
            ESGIP_LOCK_ID_AVR_VER,
            ESGIP_LOCK_ID_AVRBOOT_VER,
            ESGIP_LOCK_ID_EMBER_VER,
            ESGIP_LOCK_ID_LOCK_BOOT_VER,
            ESGIP_LOCK_ID_CFG_TIME,
            ESGIP_LOCK_ID_ZIGBEE_MAC,
            ESGIP_LOCK_ID_ZAC_STRING,
            ESGIP_LOCK_ID_Trans_ID,
            ESGIP_LOCK_ID_LOCK_MAIN_PRODUCT_ID,
            ESGIP_LOCK_ID_LOCK_BOOT_PRODUCT_ID
        }
        /// <summary>
        /// Backing fields for the properties below. Their types set how many bytes MapFromAttributs
        /// reads through Marshal.SizeOf: 2 for each ushort and 4 for each uint.
        /// </summary>
        private ushort m_LockInternalID ;
        private uint m_LockFWVersion ;
        private ushort m_AVRVersion ;
        private ushort m_AVRBootVersion ;
        private ushort m_EmberVersion ;
        private ushort m_LockBootVersion ;
        /// <summary>
        /// Holds the converted DateTime. On the wire it travels as a 32-bit value that the DHSP
        /// helpers convert in each direction.
        /// </summary>
        private DateTime m_ConfigTimeStamp ;
        private byte[] m_ZigBeeMAC;
        private uint m_LockZACID ;
        private ushort m_LockMainProductID ;
        private ushort m_LockBootProductID ;

        [DataMember(Name = "LockInternalID", EmitDefaultValue = false)]
        public ushort LockInternalID
        {
            get
            {
                return this.m_LockInternalID ;
            }

            set
            {
                this.m_LockInternalID = value ;
            }
        }

        /// <summary>
        /// Starts as an empty string on a constructed object, so MapToAttributs can encode it
        /// before any data arrives.
        /// </summary>
        private string m_ProductString = string.Empty;

        [DataMember(Name = "ProductString", EmitDefaultValue = false)]
        public string ProductString
        {
            get
            {
                return m_ProductString ;
            }

            set
            {
                this.m_ProductString = value ;
            }
        }

        [DataMember(Name = "LockFWVersion", EmitDefaultValue = false)]
        public uint LockFWVersion
        {
            get
            {
                return this.m_LockFWVersion ;
            }

            set
            {
                this.m_LockFWVersion = value ;
            }
        }

        [DataMember(Name = "AVRVersion", EmitDefaultValue = false)]
        public ushort AVRVersion
        {
            get
            {
                return this.m_AVRVersion ;
            }

            set
            {
                this.m_AVRVersion = value ;
            }
        }

        [DataMember(Name = "AVRBootVersion", EmitDefaultValue = false)]
        public ushort AVRBootVersion
        {
            get
            {
                return this.m_AVRBootVersion ;
            }

            set
            {
                this.m_AVRBootVersion = value ;
            }
        }

        [DataMember(Name = "EmberVersion", EmitDefaultValue = false)]
        public ushort EmberVersion
        {
            get
            {
                return this.m_EmberVersion ;
            }

            set
            {
                this.m_EmberVersion = value ;
            }
        }

        [DataMember(Name = "LockBootVersion", EmitDefaultValue = false)]
        public ushort LockBootVersion
        {
            get
            {
                return this.m_LockBootVersion ;
            }

            set
            {
                this.m_LockBootVersion = value ;
            }
        }

        /// <summary>
        /// A DateTime left at its default (DateTime.MinValue) counts as a default value, so
        /// JsonSerialization leaves it out.
        /// </summary>
        [DataMember(Name = "ConfigTimeStamp", EmitDefaultValue = false)]
        public DateTime ConfigTimeStamp
        {
            get
            {
                return this.m_ConfigTimeStamp ;
            }

            set
            {
                this.m_ConfigTimeStamp = value ;
            }
        }

        [DataMember (Name = "ZigBeeMAC",EmitDefaultValue=false)]
        public byte[] ZigBeeMAC
        {
            get
            {
                return  this.m_ZigBeeMAC;
            }

            set
            {
                 this.m_ZigBeeMAC = value;
            }
        }

        [DataMember(Name = "LockZACID", EmitDefaultValue = false)]
        public uint LockZACID
        {
            get
            {
                return this.m_LockZACID ;
            }

            set
            {
                this.m_LockZACID = value ;
            }
        }
        
        [DataMember(Name = "LockMainProductID", EmitDefaultValue = false)]
        public ushort LockMainProductID
        {
            get
            {
                return this.m_LockMainProductID ;
            }

            set
            {
                this.m_LockMainProductID = value ;
            }
        }

        [DataMember(Name = "LockBootProductID", EmitDefaultValue = false)]
        public ushort LockBootProductID
        {
            get
            {
                return this.m_LockBootProductID ;
            }

            set
            {
                this.m_LockBootProductID = value ;
            }
        }

        /// <summary>
        /// Hands the message class and wireless technology to uDHSP, then runs Init with the same
        /// technology.
        /// </summary>
        public uDHSP_LockIdentification(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }
        /// <summary>
        /// Defers entirely to base.Init and adds no setup of its own.
        /// </summary>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Reads records laid out as 2 id bytes, 1 type byte, an optional length prefix and then
        /// the data. It returns false on a truncated or malformed record, throws a wrapped
        /// exception on any error including a CRC mismatch, and otherwise returns true.
        /// </summary>
        public  bool Deserialize(byte[] RecvBuf)
        {
            // - Get id
            // - Get data
            // - Save it to the proper member
            bool bSts = true;
            try
            {
                // This offset into RecvBuf is advanced past each header, length prefix and data
                // block in turn.
                int index = 0;

                ushort Count = 0;
                // Holds the start offset of the current record. It is set before the header is
                // read, so a CRC record can hash exactly the bytes that precede it.
                int iCRCIndex = index;
                byte[] eID = new byte[2];
                byte dType = 0;
                ushort ID = 0;
                // Each pass needs at least the three header bytes. One or two trailing bytes are
                // ignored, and the loop ends.
                while (index + 3 <= RecvBuf.Length)
                {

                    bool dLen = false;
                    iCRCIndex = index;
                    eID[0] = RecvBuf[index];
                    eID[1] = RecvBuf[index + 1];
                    dType = RecvBuf[index + 2];
                    index += 3;

                    // Boxing ID tells uDHSP.DeSerialize which type to produce from the two id
                    // bytes. The result is then converted back to a ushort.
                    object cID = ID;
                    uDHSP.DeSerialize(ref eID, eID.Length, cID.GetType (), ref cID);
                    ID = Convert.ToUInt16(cID);

                    byte[] data = null;
                    // GetAttributeLength gives either a fixed data length for the type or a
                    // negative code naming the length prefix: -1 for one byte, -2 for a four-byte
                    // int, -3 for a two-byte ushort. The last two are read by BitConverter in the
                    // machine's byte order. For example, code -1 followed by a length byte of 4
                    // makes a record of 3 + 1 + 4 = 8 bytes.
                    int tLen = ZigbeeAttribute.GetAttributeLength((eAttributeTypes)dType);
                    if (tLen < 0)
                    {
                        switch (tLen)
                        {
                            case -1:
                                tLen = Convert.ToInt16(RecvBuf[index]);
                                index++;
                                // A one-byte length of 0 marks an empty value. dLen lets the
                                // record be skipped further down instead of failing the whole
                                // buffer.
                                if (tLen == 0)
                                    dLen = true;
                                break;
                            case -2:
                                if (index + 4 <= RecvBuf.Length)
                                {
                                    tLen = BitConverter.ToInt32(RecvBuf, index);
                                    index += 4;
                                }
                                else
                                    return false;
                                break;
                            case -3:
                                if (index + 2 <= RecvBuf.Length)
                                {
                                    tLen = BitConverter.ToUInt16(RecvBuf, index);
                                    index += 2;
                                }
                                else
                                    return false;
                                break;
                        }
                    }

                    // A length of 0 or below reads no data, so data stays null.
                    if (tLen > 0)
                    {
                        // Rejects a declared length that runs past the buffer. For example, a
                        // length of 10 with 6 bytes left returns false before anything is copied.
                        if (tLen > RecvBuf.Length - index)
                            return false;
                        byte[] byData = new byte[tLen];
                        for (int i = 0; i < tLen; i++)
                        {
                            if (index < RecvBuf.Length)
                            {
                                byData[i] = RecvBuf[index];
                                index++;
                            }
                            else
                                return false;
                        }

                        data = byData;
                    }
                    // Every record read so far is counted, the CRC record included. The count is
                    // passed to MapFromAttributs as its index.
                    Count++;

                    if (0xF001 == ID)
                    {
                        // this is the CRC message.
                        uint iCRCValue = 0;
                        try
                        {
                            // Convert.ToUInt32 throws InvalidCastException for a byte array,
                            // because arrays are not IConvertible. The fallback therefore handles
                            // array data by reading its first four bytes with BitConverter.
                            iCRCValue = Convert.ToUInt32(data);
                        }
                        catch (InvalidCastException)
                        {
                            try
                            {
                                iCRCValue = BitConverter.ToUInt32(data, 0);
                            }
                            catch (Exception etss)
                            {
                                bSts = false;
                                throw new Exception("uDHSP_LockIdentification:Deserialize BitConverter failed to convert oData to UInt32: " + etss.ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            bSts = false;
                            throw new Exception("uDHSP_LockIdentification:Deserialize failed to convert oData to UInt32: " + ex.ToString());
                        }
                        // The hashed range is bytes 0 up to, but not including, iCRCIndex. For a
                        // CRC record that starts at offset 40, bytes 0-39 go through computeCRC32
                        // with seed 0, and records after the CRC are not covered.
                        byte[] byCRCBuffer = new byte[iCRCIndex];
                        for (int iCRC = 0; iCRC < iCRCIndex; iCRC++)
                        {
                            byCRCBuffer[iCRC] = RecvBuf[iCRC];
                        }
                        uint iCalCRC = uDHSP.CRCFirmware32.computeCRC32(0, ref byCRCBuffer);
                        if (iCalCRC != iCRCValue)
                        {
                            // This exception is caught by the outer handler and rethrown wrapped,
                            // so callers see "Deserialize failed" with the mismatch as the inner
                            // exception.
                            throw new Exception("uDHSP_LockIdentification:CRC32 does not match : Calculated =" + iCalCRC.ToString() + " Received=" + iCRCValue.ToString());
                        }
                    }
                    else
                    {
                        // A typed record without data passes only when it was an empty
                        // length-prefixed value, and then it is skipped without mapping. A record
                        // of type 0 with no data still reaches MapFromAttributs with null.
                        if ((dType != 0 && data == null))
                        {
                            if (dLen)
                                continue;
                            else
                                return false;
                        }
                        MapFromAttributs(ID, data, Count);
                    }
                }
                // After the last record, a sentinel id 0xF10F is passed with null data. In this
                // class it matches no case and falls to the default branch, so its only effect is
                // to hand the final record count to the override.
                MapFromAttributs(0xF10F, null, Count);
            }
            catch (Exception ed)
            {
                // Properties mapped before a failure or an early false return keep their new
                // values, because nothing is rolled back.
                throw new Exception("uDHSP_LockIdentification:Deserialize failed:", ed);
            }
            return bSts;
        }

        public void CopyToBase(uDHSP OtherBase)
        {
            // Properties are taken from the other object's runtime type and written through this
            // object's property of the same name.
            var properties = OtherBase.GetType().GetProperties();
            // A property that is missing here, or read-only here, is skipped. A same-named
            // property of a different type makes SetValue throw ArgumentException. Array values
            // such as ZigBeeMAC end up shared between both objects rather than duplicated.
            foreach (var otherproperty in properties)
            {
                var property = this.GetType().GetProperty(otherproperty.Name);
                if (this.GetType().GetProperty(otherproperty.Name) != null &&
                    (this.GetType().GetProperty(otherproperty.Name).CanWrite))
                {
                    property.SetValue(this, otherproperty.GetValue(OtherBase, null), null);
                }
            }
        }
        /// <summary>
        /// Members at their default value are left out of the output, so a LockFWVersion of 0 or a
        /// null ZigBeeMAC produces no key at all.
        /// </summary>
        public string JsonSerialization()
        {
            string jsonString = string.Empty ;
            try
            {
                using (MemoryStream stream1 = new MemoryStream())
                {
                    // The serializer is built for the runtime type, so a derived instance is
                    // written with its own contract.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(this .GetType ());
                    ser.WriteObject(stream1, this );
                    // The serializer writes UTF-8, and JsonDeserialization reads it back as UTF-8.
                    jsonString = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_LockIdentification:JsonSerialization failed: ", ex);
            }
            return jsonString;
        }

        /// <summary>
        /// DataContractJsonSerializer builds the object without running any constructor. Init is
        /// therefore not called and the m_ProductString initializer does not apply, so a property
        /// absent from the JSON keeps its type default, for example a null ProductString.
        /// </summary>
        public static uDHSP_LockIdentification JsonDeserialization(string jsonString)
        {
            uDHSP_LockIdentification obj = null;

            try
            {
                // The buffer is sized to the UTF-8 byte count of the text.
                byte[] Buffer = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, Buffer, 0);
                using(MemoryStream stream1 = new MemoryStream(Buffer))
                {
                    // A null jsonString fails earlier, in GetByteCount, and that
                    // ArgumentNullException comes out wrapped like any other failure.
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(uDHSP_LockIdentification));
                    obj = (uDHSP_LockIdentification)ser.ReadObject (stream1);
                }
            }
            catch (Exception ex )
            {
                throw new Exception("uDHSP_LockIdentification:JsonDeserialization failed: ", ex);
            }
            return obj;
        }

        /// <summary>
        /// Reports a single message item to the base class.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            return 1;
        }

        /// <summary>
        /// Stores one decoded record into its property. iIndex is not read in this override, and
        /// any failure, such as oData not being a byte array, is rethrown wrapped.
        /// </summary>
        protected override bool MapFromAttributs(ushort ID, object oData, UInt16 iIndex)
        {
            bool bSts = true;
            try
            {
                // Id 0xF000 also carries the transaction id. It is handled before the enum switch
                // and follows the same steps as ESGIP_LOCK_ID_Trans_ID (10).
                if (0xF000 == ID)
                {
                    byte[] byData = (byte[])oData;
                    object FLCID = this.TransactionID;
                    // The number of bytes to read comes from Marshal.SizeOf of the current value,
                    // so it follows the declared type of TransactionID.
                    uDHSP.DeSerialize(ref byData, Marshal.SizeOf(this.TransactionID), FLCID.GetType() , ref FLCID);
                    this.TransactionID = Convert.ToUInt32(FLCID);
                    return true;
                }

                switch ((eLockIdentificationAttributes)ID)
                {
                    // Each numeric case follows one pattern: box the current property to name the
                    // target type, read Marshal.SizeOf bytes (2 for ushort, 4 for uint), then
                    // convert the result back and store it.
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_ID:
                        byte[] LockInternalIDBuf = (byte[])oData;
                        object PropertyLockInternalID = this.LockInternalID;
                        uDHSP.DeSerialize(ref LockInternalIDBuf, Marshal.SizeOf(this.LockInternalID), PropertyLockInternalID.GetType(), ref PropertyLockInternalID);
                        this.LockInternalID = Convert.ToUInt16(PropertyLockInternalID);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_PRODUCT_STR:
                        byte[] Propertytemp = (byte[])oData;
                        // Trailing zero bytes are trimmed before decoding. For example, bytes
                        // 'A','B',0,0 stop i at 1, i++ gives 2, and "AB" is stored. A buffer of
                        // all zeros leaves i at -1, which becomes 0 and stores an empty string.
                        int i = Propertytemp.Length-1;
                        for( ;i >= 0 && Propertytemp[i] == 0;i--)
                        {}
                        i++;
                        byte[] PropertyProductStringBuf = new byte[i];
                        for (int j = 0; j < PropertyProductStringBuf.Length  ; j++)
                            PropertyProductStringBuf[j] = Propertytemp[j];
                        this.ProductString = Encoding.UTF8.GetString(PropertyProductStringBuf);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_FW_VER:
                        byte[] LockFWVersionBuf = (byte[])oData;
                        object PropertyLockFWVersion = this.LockFWVersion;
                        uDHSP.DeSerialize(ref LockFWVersionBuf, Marshal.SizeOf(this.LockFWVersion), PropertyLockFWVersion.GetType(), ref PropertyLockFWVersion);
                        this.LockFWVersion = Convert.ToUInt32(PropertyLockFWVersion);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_AVR_VER:
                        byte[] AVRVersionBuf = (byte[])oData;
                        object PropertyAVRVersion = this.AVRVersion;
                        uDHSP.DeSerialize(ref AVRVersionBuf, Marshal.SizeOf(this.AVRVersion), PropertyAVRVersion.GetType(), ref PropertyAVRVersion);
                        this.AVRVersion = Convert.ToUInt16(PropertyAVRVersion);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_AVRBOOT_VER:
                        byte[] AVRBootVersionBuf = (byte[])oData;
                        object PropertyAVRBootVersion = this.AVRBootVersion;
                        uDHSP.DeSerialize(ref AVRBootVersionBuf, Marshal.SizeOf(this.AVRBootVersion), PropertyAVRBootVersion.GetType(), ref PropertyAVRBootVersion);
                        this.AVRBootVersion = Convert.ToUInt16(PropertyAVRBootVersion);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_EMBER_VER:
                        byte[] EmberVersionBuf = (byte[])oData;
                        object PropertyEmberVersion = this.EmberVersion;
                        uDHSP.DeSerialize(ref EmberVersionBuf, Marshal.SizeOf(this.EmberVersion), PropertyEmberVersion.GetType(), ref PropertyEmberVersion);
                        this.EmberVersion = Convert.ToUInt16(PropertyEmberVersion);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_BOOT_VER:
                        byte[] LockBootVersionBuf = (byte[])oData;
                        object PropertyLockBootVersion = this.LockBootVersion;
                        uDHSP.DeSerialize(ref LockBootVersionBuf, Marshal.SizeOf(this.LockBootVersion), PropertyLockBootVersion.GetType(), ref PropertyLockBootVersion);
                        this.LockBootVersion = Convert.ToUInt16(PropertyLockBootVersion);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_CFG_TIME:
                        byte[] PropertyConfigTimeStampBuf = (byte[])oData;
                        uint PropertyConfigTimeStampTemp = 0;
                        object PropertyConfigTimeStamp = PropertyConfigTimeStampTemp;
                        // The timestamp arrives as a 4-byte unsigned value. It is read into a uint
                        // and turned into a DateTime by DHSP.ConvertToDateTime, the reverse of
                        // ConvertDateTimeToZCL used in MapToAttributs.
                        uDHSP.DeSerialize(ref PropertyConfigTimeStampBuf, Marshal.SizeOf(PropertyConfigTimeStampTemp), PropertyConfigTimeStampTemp.GetType(), ref PropertyConfigTimeStamp);
                        PropertyConfigTimeStampTemp = Convert.ToUInt32(PropertyConfigTimeStamp);

                        this.ConfigTimeStamp = DHSP.ConvertToDateTime(PropertyConfigTimeStampTemp);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_ZIGBEE_MAC:
                        // The property ends up referring to the received array itself, at whatever
                        // length it arrived.
                        ZigBeeMAC = new byte[8];
                        ZigBeeMAC = (byte[])oData;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_ZAC_STRING:
                        byte[] LockZACIDBuf = (byte[])oData;
                        object PropertyLockZACID= this.LockZACID;
                        uDHSP.DeSerialize(ref LockZACIDBuf, Marshal.SizeOf(this.LockZACID), PropertyLockZACID.GetType(), ref PropertyLockZACID);
                        this.LockZACID = Convert.ToUInt32(PropertyLockZACID);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_Trans_ID:
                        byte[] TransactionIDBuf = (byte[])oData;
                        object PropertyFLCID = this.TransactionID;
                        uDHSP.DeSerialize(ref TransactionIDBuf, Marshal.SizeOf(this.TransactionID), PropertyFLCID.GetType(), ref PropertyFLCID);
                        this.TransactionID = Convert.ToUInt32(PropertyFLCID);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_MAIN_PRODUCT_ID:
                        byte[] LockMainProductIDBuf = (byte[])oData;
                        object PropertyLockMainProductID = this.LockMainProductID;
                        uDHSP.DeSerialize(ref LockMainProductIDBuf, Marshal.SizeOf(this.LockMainProductID), PropertyLockMainProductID.GetType(), ref PropertyLockMainProductID);
                        this.LockMainProductID = Convert.ToUInt16(PropertyLockMainProductID);
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_BOOT_PRODUCT_ID:
                        byte[] LockBootProductIDBuf = (byte[])oData;
                        object PropertyLockBootProductID = this.LockBootProductID;
                        uDHSP.DeSerialize(ref LockBootProductIDBuf, Marshal.SizeOf(this.LockBootProductID), PropertyLockBootProductID.GetType(), ref PropertyLockBootProductID);
                        this.LockBootProductID = Convert.ToUInt16(PropertyLockBootProductID);
                        break;

                    // Ids outside the enum, including the 0xF10F sentinel from Deserialize, change
                    // nothing and still return true.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                bSts = false;
                throw new Exception("uDHSP_LockIdentification:MapFromAttributs failed: ", ex);
            }
            return bSts;
        }

        /// <summary>
        /// Works in the reverse direction: for an id it returns the property value in oData and, in
        /// AType, the attribute type the encoder uses to write it. 16-bit fields map to INT16U and
        /// 32-bit fields to INT32U. iIndex is not read here.
        /// </summary>
        protected override bool MapToAttributs(ushort ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            bool bSts = true;
            try
            {
                switch ((eLockIdentificationAttributes)ID)
                {
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_ID:
                        oData = LockInternalID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_PRODUCT_STR:
                        // The string is encoded as UTF-8 bytes without the zero padding that
                        // MapFromAttributs strips. If ProductString is null, as it can be after
                        // JsonDeserialization, GetBytes throws and the failure comes out wrapped.
                        byte[] Buffer = Encoding.UTF8.GetBytes(this.ProductString);
                        oData = Buffer;
                        AType = eAttributeTypes.ZCL_CHAR_STRING_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_FW_VER:
                        oData = LockFWVersion;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_AVR_VER:
                        oData = AVRVersion;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_AVRBOOT_VER:
                        oData = AVRBootVersion;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_EMBER_VER:
                        oData = EmberVersion;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_BOOT_VER:
                        oData = LockBootVersion;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_CFG_TIME:
                        // The DateTime is converted back to its 32-bit attribute value so that it
                        // matches the 4-byte read in MapFromAttributs.
                        oData = DHSP.ConvertDateTimeToZCL((this.ConfigTimeStamp));
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_ZIGBEE_MAC:
                        // The array is handed out as is, and it is null if no MAC was ever set.
                        oData = ZigBeeMAC;
                        AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_ZAC_STRING:
                        oData = LockZACID;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_Trans_ID:
                        oData = TransactionID;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_MAIN_PRODUCT_ID:
                        oData = LockMainProductID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_BOOT_PRODUCT_ID:
                        oData = LockBootProductID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    // An unknown id returns false and leaves oData and AType as they came in. Id
                    // 0xF000, which MapFromAttributs accepts, lands here as well.
                    default:
                        bSts = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                bSts = false;
                throw new Exception("uDHSP_LockIdentification:MapToAttributs failed: ", ex);
            }
            return bSts;
        }
    }
}
