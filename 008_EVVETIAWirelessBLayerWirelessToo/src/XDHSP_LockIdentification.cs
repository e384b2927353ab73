/*
 * Decodes and encodes lock identification messages, which describe each lock's IDs, product
 * string, firmware and boot versions, configuration time and ZigBee MAC. On receive,
 * MapFromAttributs takes one attribute ID and value per call and writes it into a single set of
 * working fields. A lock ID attribute at an index above 1, or ID 0xF0FF, first pushes the fields
 * gathered so far into m_LockList as a LockInfo record. On send, GetMessageItemCT gives the record
 * count, and MapToAttributs reloads the working fields from record iIndex before it returns one
 * value and its ZCL type. Records are kept unique by node ID, and JSON helpers round-trip the
 * object with DataContractJsonSerializer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.IO;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    [DataContract(Name = "XDHSP_LockIdentification")]
    public class XDHSP_LockIdentification : XDHSP
    {
        // *  private variables
        private List<LockInfo> m_LockList = null;
        /// <summary>
        /// The fields from here to m_ZigBeeMAC form the working record. Decoding fills them,
        /// AddToList and AddToListCurrent copy them into a LockInfo, and MapToAttributs overwrites
        /// them from a stored record before it encodes.
        /// </summary>
        private UInt16 m_LockInternalID = 0;
        private string m_ProductString = string.Empty;
        private UInt32 m_LockFWVersion = 0;
        private UInt16 m_AVRVersion = 0;
        private UInt16 m_AVRBootVersion = 0;
        private UInt16 m_EmberVersion = 0;
        private UInt16 m_LockBootVersion = 0;
        /// <summary>
        /// Holds DateTime.MinValue until a CFG_TIME attribute is decoded or the property is set.
        /// </summary>
        private DateTime m_ConfigTimeStamp;
        /// <summary>
        /// Decoded from its attribute, but it is not copied into LockInfo records and
        /// MapToAttributs has no case for it.
        /// </summary>
        private UInt16 m_FirstEmptyUserIndex = 0;
        /// <summary>
        /// Starts as eight zero bytes. Decoding a ZIGBEE_MAC attribute replaces it with the
        /// received array, whatever that array's length is.
        /// </summary>
        private byte[] m_ZigBeeMAC = new byte[8];

        /// <summary>
        /// This is the node ID that IsEqualLock compares against, and LockExistInList writes it
        /// just before each search. Because it is static, one value is shared by every instance of
        /// this class.
        /// </summary>
        static UInt16 CurrentNodeID = 0;

        // *  Properties
        // * Lock Identification List
        [DataMember(Name = "LockIdentificationList")]
        public List<LockInfo> LockIdentificationList
        {
            // Returns the live list, so callers can add or remove records directly. If the setter
            // stores null, GetMessageItemCT reports 1, and the Add paths fail inside their try
            // blocks.
            get { return m_LockList; }
            set { m_LockList = value; }
        }

        // * Class Attribute Enum Type
        protected override System.Array ClassAttributeEnumType()
        {

            // A default enum instance is used only to obtain the enum's Type. The method returns
            // the eleven IDs 0x2300 through 0x230A.
            eLockIdentificationAttributes es = new eLockIdentificationAttributes();
            return Enum.GetValues(es.GetType());
        }

        /// <summary>
        /// These are the attribute IDs this message understands. Both map methods cast the raw
        /// UInt16 ID to this enum, and an ID outside it matches no case.
        /// </summary>
        public enum eLockIdentificationAttributes : int
        {
            ESGIP_LOCK_ID_LOCK_ID = 0x2300,
            ESGIP_LOCK_ID_NODE_ID = 0x2301,
            ESGIP_LOCK_ID_PRODUCT_STR = 0x2302,
            ESGIP_LOCK_ID_LOCK_FW_VER = 0x2303,
            ESGIP_LOCK_ID_AVR_VER = 0x2304,
            ESGIP_LOCK_ID_AVRBOOT_VER = 0x2305,
            ESGIP_LOCK_ID_EMBER_VER = 0x2306,
            ESGIP_LOCK_ID_LOCK_BOOT_VER = 0x2307,
            ESGIP_LOCK_ID_CFG_TIME = 0x2308,
            ESGIP_LOCK_ID_ZIGBEE_MAC = 0x2309,
            ESGIP_LOCK_ID_FIRST_EMPTY_INDEX = 0x230A,
        };

        // * Lock Internal ID
        public UInt16 LockInternalID
        {
            get { return m_LockInternalID; }
            set { m_LockInternalID = value; }
        }

        // * Product String
        public string ProductString
        {
            get { return m_ProductString; }
            set { m_ProductString = value; }
        }

        // * Lock FW Version
        public UInt32 LockFWVersion
        {
            get { return m_LockFWVersion; }
            set { m_LockFWVersion = value; }
        }

        // * AVR Version
        public UInt16 AVRVersion
        {
            get { return m_AVRVersion; }
            set { m_AVRVersion = value; }
        }

        // * AVR Boot Version
        public UInt16 AVRBootVersion
        {
            get { return m_AVRBootVersion; }
            set { m_AVRBootVersion = value; }
        }

        // * Ember Version
        public UInt16 EmberVersion
        {
            get { return m_EmberVersion; }
            set { m_EmberVersion = value; }
        }

        // * Lock Boot Version
        public UInt16 LockBootVersion
        {
            get { return m_LockBootVersion; }
            set { m_LockBootVersion = value; }
        }

        // * Config Time Stamp
        public DateTime ConfigTimeStamp
        {
            get { return m_ConfigTimeStamp; }
            set { m_ConfigTimeStamp = value; }
        }

        // * First Empty User Index
        public UInt16 FirstEmptyUserIndex
        {
            get { return m_FirstEmptyUserIndex; }
            set { m_FirstEmptyUserIndex = value; }
        }

        /// <summary>
        /// The getter hands out the working array itself, so writing into it changes the working
        /// MAC. The setter accepts an array of any length, or null.
        /// </summary>
        public byte[] ZigBeeMAC
        {
            get { return m_ZigBeeMAC; }
            set { m_ZigBeeMAC = value; }
        }

        // *  Constructor. Selects the right class attributes variables to use.
        public XDHSP_LockIdentification(eLegacyMessageClass eMessageID)
            : base(eMessageID)
        {
            // Every instance is initialised for EPlex, whatever message ID is passed in. Init then
            // leaves it with an empty record list.
            Init(eWirelessTechnology.EPlex);
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
            // The list is created after base initialisation. Calling Init again replaces the list
            // and discards any stored records.
            m_LockList = new List<LockInfo>();
        }

        // *  function to return current object Class members
        public IList<LockInfo> GetLockList()
        {
            // Returns a read-only view of m_LockList, so records added later still appear in it.
            // The LockInfo objects inside can still be modified, and a null list makes this call
            // throw.
            return m_LockList.AsReadOnly();
        }

        // * function to add local Lock Identification information to LockList
        public bool AddToListCurrent()
        {
            bool ret = true;
            try
            {
                // Takes a snapshot of the working fields. The MAC is copied into a new array so
                // that later decoding cannot alter the stored record. FirstEmptyUserIndex has no
                // place in LockInfo and is dropped.
                LockInfo ci = new LockInfo();
                ci.m_LockInternalID = this.LockInternalID;
                ci.m_NodeID = this.NodeID;
                ci.m_ProductString = this.ProductString;
                ci.m_LockFWVersion = this.LockFWVersion;
                ci.m_AVRVersion = this.AVRVersion;
                ci.m_AVRBootVersion = this.AVRBootVersion;
                ci.m_EmberVersion = this.EmberVersion;
                ci.m_LockBootVersion = this.LockBootVersion;
                ci.m_ConfigTimeStamp = this.ConfigTimeStamp;
                ci.m_ZigBeeMAC = new byte[this.ZigBeeMAC.Length];
                this.ZigBeeMAC.CopyTo(ci.m_ZigBeeMAC, 0);

                // Records are unique by node ID. For example, if the list already holds node
                // 0x0012 and NodeID is 0x0012, nothing is added and the method returns false.
                if (!LockExistInList())
                {
                    m_LockList.Add(ci);
                }
                else
                {
                    ret = false;
                }
            }
            catch (Exception ex)
            {
                ret = false;

                // Any failure is rethrown wrapped, for example when ZigBeeMAC is null and its
                // Length is read.
                throw new Exception("XDHSP_LockIdentification:AddToListCurrent failed: ", ex);
            }
            return ret;
        }

        // * Here is the function used to map a XDHSP class to the string (json) format
        public string JsonSerialization()
        {
            string sSerialized = string.Empty;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // The serializer is built for the runtime type. Among this class's own members
                    // only LockIdentificationList carries DataMember, so working fields such as
                    // ProductString are not written to the JSON.
                    System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(this.GetType());
                    serializer.WriteObject(stream, this);
                    // The serializer writes UTF-8 bytes into the stream, and this line turns them
                    // back into a string.
                    sSerialized = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockIdentification:JsonSerialization failed: ", ex);
            }

            return sSerialized;
        }

        // * Here is the function to map a json format back to the XDHSP class
        public static XDHSP_LockIdentification JsonDeserialization(string jsonString)
        {
            XDHSP_LockIdentification obSer = null;
            try
            {
                // The buffer is sized exactly with GetByteCount and then filled. A null jsonString
                // throws here, and the catch below wraps that error.
                byte[] _bData = new byte[System.Text.Encoding.UTF8.GetByteCount(jsonString)];
                System.Text.Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, _bData, 0);

                using (MemoryStream stream = new MemoryStream(_bData))
                {
                    System.Runtime.Serialization.Json.DataContractJsonSerializer deserializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(XDHSP_LockIdentification));
                    // DataContractJsonSerializer does not run constructors or field initializers.
                    // If the JSON lacks LockIdentificationList, m_LockList stays null, and fields
                    // that are not data members (for example the MAC) are left at their type
                    // defaults.
                    obSer = (XDHSP_LockIdentification)deserializer.ReadObject(stream);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockIdentification:JsonDeserialization failed: ", ex);
            }
            return obSer;
        }


        // * class is used to store Lock Identification information
        [Serializable]
        [DataContract(Name = "LockIdentificationInfo")]
        public class LockInfo
        {
            /// <summary>
            /// One stored lock record. Its JSON names come from the DataMember names, so the node
            /// ID is written as LockNodeID, not NodeID.
            /// </summary>
            [DataMember(Name = "LockInternalID")]
            public UInt16 m_LockInternalID;
            [DataMember(Name = "LockNodeID")]
            public UInt16 m_NodeID;
            [DataMember(Name = "ProductString")]
            public string m_ProductString;
            [DataMember(Name = "LockFWVersion")]
            public UInt32 m_LockFWVersion;
            [DataMember(Name = "AVRVersion")]
            public UInt16 m_AVRVersion;
            [DataMember(Name = "AVRBootVersion")]
            public UInt16 m_AVRBootVersion;
            [DataMember(Name = "EmberVersion")]
            public UInt16 m_EmberVersion;
            [DataMember(Name = "LockBootVersion")]
            public UInt16 m_LockBootVersion;
            [DataMember(Name = "ConfigTimeStamp")]
            public DateTime m_ConfigTimeStamp;
            /// <summary>
            /// The copy code reads this array's Length. A null MAC here makes AddToList(LockInfo)
            /// and MapToAttributs throw their wrapped exceptions.
            /// </summary>
            [DataMember(Name = "ZigBeeMAC")]
            public byte[] m_ZigBeeMAC;
        };


        /// <summary>
        /// This is the predicate for List.Find. It receives only the record, so the target node ID
        /// comes from the static CurrentNodeID.
        /// </summary>
        static private bool IsEqualLock(LockInfo obj)
        {
            if (obj.m_NodeID == CurrentNodeID)
            {
                return true;
            }
            return false;
        }

        // * function to check if the lock information of the current node is already in LockList
        private bool LockExistInList()
        {
            // NodeID must be stored before Find runs, because IsEqualLock reads it. With a null
            // list the method returns false.
            CurrentNodeID = NodeID;
            if (m_LockList != null)
            {
                if (m_LockList.Find(IsEqualLock) == null)
                {
                    // current node is not in LockList
                    return false;
                }
                return true;
            }
            return false;
        }

        // * function to add Lock Identification information to LockList
        private void AddToList()
        {
            try
            {
                // Builds the same snapshot as AddToListCurrent. MapFromAttributs uses it to close
                // off the previous lock's record.
                LockInfo ci = new LockInfo();
                ci.m_LockInternalID = this.LockInternalID;
                ci.m_NodeID = this.NodeID;
                ci.m_ProductString = this.ProductString;
                ci.m_LockFWVersion = this.LockFWVersion;
                ci.m_AVRVersion = this.AVRVersion;
                ci.m_AVRBootVersion = this.AVRBootVersion;
                ci.m_EmberVersion = this.EmberVersion;
                ci.m_LockBootVersion = this.LockBootVersion;
                ci.m_ConfigTimeStamp = this.ConfigTimeStamp;
                ci.m_ZigBeeMAC = new byte[this.ZigBeeMAC.Length];
                this.ZigBeeMAC.CopyTo(ci.m_ZigBeeMAC, 0);

                // Unlike AddToListCurrent, a duplicate node ID is dropped here without any signal
                // to the caller.
                if (!LockExistInList())
                {
                    m_LockList.Add(ci);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("XDHSP_LockIdentification:AddToList2 failed:", ex);
            }
        }

        // * function to add to LockList a new Lock Identification information
        public bool AddToList(LockInfo ci)
        {
            bool ret = true;
            try
            {
                // A null record returns false before any working field is touched.
                if (ci == null)
                {
                    ret = false;
                    return ret;
                }

                // The working fields are overwritten from ci before the duplicate test. Even when
                // false is returned, they now hold ci's values, and the test uses ci's node ID.
                this.LockInternalID = ci.m_LockInternalID;
                this.NodeID = ci.m_NodeID;
                this.ProductString = ci.m_ProductString;
                this.LockFWVersion = ci.m_LockFWVersion;
                this.AVRVersion = ci.m_AVRVersion;
                this.AVRBootVersion = ci.m_AVRBootVersion;
                this.EmberVersion = ci.m_EmberVersion;
                this.LockBootVersion = ci.m_LockBootVersion;
                this.ConfigTimeStamp = ci.m_ConfigTimeStamp;
                this.ZigBeeMAC = new byte[ci.m_ZigBeeMAC.Length];
                ci.m_ZigBeeMAC.CopyTo(this.ZigBeeMAC, 0);

                if (!LockExistInList())
                {
                    // The caller's object itself is stored, not a copy. Later changes to ci
                    // therefore change the stored record.
                    m_LockList.Add(ci);
                }
                else
                {
                    ret = false;
                }
            }
            catch (Exception ex)
            {
                ret = false;

                throw new Exception("XDHSP_LockIdentification:AddToList1 failed: ", ex);
            }
            return ret;
        }

        // * function to return the number of Lock identification items in the Lock List
        protected override int GetMessageItemCT()
        {

            // With an empty list the count is 0. The method returns 1 only when the list is null.
            if (m_LockList != null)
            {
                return m_LockList.Count;
            }
            return 1;
        }

        // * function to build class instance from message attributes
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            bool ret = true;
            try
            {
                // Attribute 0xF000 carries the transaction ID, which is decoded as a four-byte
                // unsigned value.
                if (ID == 0xF000)
                {
                    byte[] bData = (byte[])oData;
                    object oValue = this.TransactionID;
                    XDHSP.DeSerialize(
                                ref bData,
                                Marshal.SizeOf<UInt32>(this.TransactionID),
                                this.TransactionID.GetType(),
                                ref oValue);
                    this.TransactionID = Convert.ToUInt32(oValue);
                    ret = true;
                }
                else if (ID == 0xF0FF)
                {
                    // At an index of 0 or 1 nothing is flushed. Above 1, the fields gathered so
                    // far are pushed as a record.
                    if (iIndex > 1)
                    {
                        AddToList();
                    }
                }
                else
                {
                    switch ((eLockIdentificationAttributes)ID)
                    {
                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_ID:
                            {
                                // The working fields still hold the values gathered before this
                                // lock ID, so they are flushed as a record before the new ID
                                // overwrites them. For example, a lock ID at iIndex 2 stores the
                                // earlier lock, unless its node ID is already listed.
                                if (iIndex > 1)
                                {
                                   AddToList();
                                }
                                // DeSerialize receives the boxed current value, a size of 2 bytes
                                // and the target type. It returns the decoded value through
                                // oValue, which is then converted back to UInt16.
                                byte[] bData = (byte[])oData;
                                object oValue = this.LockInternalID;
                                XDHSP.DeSerialize(
                                    ref bData,
                                    Marshal.SizeOf<UInt16>(this.LockInternalID),
                                    this.LockInternalID.GetType(),
                                    ref oValue);
                                this.LockInternalID = Convert.ToUInt16(oValue);

                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_NODE_ID:
                            {
                                // The node ID decoded here is the key that LockExistInList later
                                // uses to reject duplicates.
                                byte[] bData = (byte[])oData;
                                object oValue = this.NodeID;
                                XDHSP.DeSerialize(
                                    ref bData,
                                    Marshal.SizeOf<UInt16>(this.NodeID),
                                    this.NodeID.GetType(),
                                    ref oValue);
                                this.NodeID = Convert.ToUInt16(oValue);

                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_PRODUCT_STR:
                            {
                                byte[] bunit = (byte[])oData;
                                // Trailing zero bytes are trimmed by scanning back from the end.
                                // For {0x41,0x42,0,0}, k moves from 3 to 1 and then becomes 2, so
                                // two bytes are kept. An all-zero or empty array gives an empty
                                // string, and zeros in the middle are kept.
                                int k = bunit.Length - 1;
                                while (k >= 0 && bunit[k] == 0) { k--; }; k++;
                                byte[] bunit2 = new byte[k];
                                for (int i = 0; i < bunit2.Length; i++)
                                {
                                    bunit2[i] = bunit[i];
                                }
                                // The trimmed bytes are read as UTF-8, which mirrors the encoding
                                // used by MapToAttributs.
                                this.ProductString = System.Text.Encoding.UTF8.GetString(bunit2);
                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_FW_VER:
                            {
                                byte[] bData = (byte[])oData;
                                object oValue = this.LockFWVersion;
                                XDHSP.DeSerialize(
                                    ref bData,
                                    Marshal.SizeOf<UInt32>(this.LockFWVersion),
                                    this.LockFWVersion.GetType(),
                                    ref oValue);
                                this.LockFWVersion = Convert.ToUInt32(oValue);

                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_AVR_VER:
                            {
                                byte[] bData = (byte[])oData;
                                object oValue = this.AVRVersion;
                                XDHSP.DeSerialize(
                                    ref bData,
                                    Marshal.SizeOf<UInt16>(this.AVRVersion),
                                    this.AVRVersion.GetType(),
                                    ref oValue);
                                this.AVRVersion = Convert.ToUInt16(oValue);

                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_AVRBOOT_VER:
                            {
                                byte[] bData = (byte[])oData;
                                object oValue = this.AVRBootVersion;
                                XDHSP.DeSerialize(
                                    ref bData,
                                    Marshal.SizeOf<UInt16>(this.AVRBootVersion),
                                    this.AVRBootVersion.GetType(),
                                    ref oValue);
                                this.AVRBootVersion = Convert.ToUInt16(oValue);

                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_EMBER_VER:
                            {
                                byte[] bData = (byte[])oData;
                                object oValue = this.EmberVersion;
                                XDHSP.DeSerialize(
                                    ref bData,
                                    Marshal.SizeOf<UInt16>(this.EmberVersion),
                                    this.EmberVersion.GetType(),
                                    ref oValue);
                                this.EmberVersion = Convert.ToUInt16(oValue);

                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_BOOT_VER:
                            {
                                byte[] bData = (byte[])oData;
                                object oValue = this.LockBootVersion;
                                XDHSP.DeSerialize(
                                    ref bData,
                                    Marshal.SizeOf<UInt16>(this.LockBootVersion),
                                    this.LockBootVersion.GetType(),
                                    ref oValue);
                                this.LockBootVersion = Convert.ToUInt16(oValue);

                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_CFG_TIME:
                            {
                                byte[] bData = (byte[])oData;
                                // The time arrives as a four-byte unsigned value and is converted
                                // by DHSP.ConvertToDateTime. MapToAttributs uses
                                // DHSP.ConvertDateTimeToZCL for the reverse step, so the two
                                // conversions must stay matched.
                                UInt32 ul = 0;
                                object oValue = ul;
                                XDHSP.DeSerialize(
                                    ref bData,
                                    Marshal.SizeOf<UInt32>(ul),
                                    ul.GetType(),
                                    ref oValue);
                                ul = Convert.ToUInt32(oValue);
                                this.ConfigTimeStamp = DHSP.ConvertToDateTime(ul);

                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_FIRST_EMPTY_INDEX:
                            {
                                byte[] bData = (byte[])oData;
                                // The field is reset to zero before decoding, so oValue starts
                                // from 0 rather than from an earlier lock's value.
                                this.FirstEmptyUserIndex = 0;
                                object oValue = this.FirstEmptyUserIndex;
                                XDHSP.DeSerialize(
                                   ref bData,
                                   Marshal.SizeOf<UInt16>(this.FirstEmptyUserIndex),
                                   this.FirstEmptyUserIndex.GetType(),
                                   ref oValue);
                                this.FirstEmptyUserIndex = Convert.ToUInt16(oValue);
                                if (this.FirstEmptyUserIndex == 0)    // * phasing in - 0 indicates prior to the associate exchange.  Value is not updated
                                { this.FirstEmptyUserIndex = 10; }   // * Enrolled Users are allocated 1-9 if not then 10 is the first unassigned user
                                break;
                            }

                        case eLockIdentificationAttributes.ESGIP_LOCK_ID_ZIGBEE_MAC:
                            {
                                // The field ends up holding the received array itself, with no
                                // length check.
                                this.ZigBeeMAC = new byte[8];
                                this.ZigBeeMAC = (byte[])oData;

                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;

                // Errors such as oData not being a byte array are rethrown wrapped. The method
                // throws rather than returning false.
                throw new Exception("XDHSP_LockIdentification:MapFromAttributs failed: ", ex);
            }
            return ret;
        }

        // * function to build message attributes from class instance
        protected override bool MapToAttributs(UInt16 ID,
                                               ref object oData,
                                               ref eAttributeTypes AType,
                                               UInt16 iIndex)
        {
            bool ret = true;
            try
            {
                // When record iIndex exists, it is loaded into the working fields. Otherwise the
                // fields are encoded as they stand. With three records, iIndex 1 encodes the
                // second record and iIndex 3 encodes the current fields.
                if ((m_LockList != null) && (m_LockList.Count > iIndex))
                {
                    LockInfo ci = m_LockList[iIndex];

                    this.LockInternalID = ci.m_LockInternalID;
                    this.NodeID = ci.m_NodeID;
                    this.ProductString = ci.m_ProductString;
                    this.LockFWVersion = ci.m_LockFWVersion;
                    this.AVRVersion = ci.m_AVRVersion;
                    this.AVRBootVersion = ci.m_AVRBootVersion;
                    this.EmberVersion = ci.m_EmberVersion;
                    this.LockBootVersion = ci.m_LockBootVersion;
                    this.ConfigTimeStamp = ci.m_ConfigTimeStamp;
                    this.ZigBeeMAC = new byte[ci.m_ZigBeeMAC.Length];
                    ci.m_ZigBeeMAC.CopyTo(this.ZigBeeMAC, 0);
                }

                // IDs not listed in this switch, including FIRST_EMPTY_INDEX, reach the default
                // case, and unknown IDs in MapFromAttributs simply return true.
                switch ((eLockIdentificationAttributes)ID)
                {
                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_ID:
                        {
                            oData = (object)this.LockInternalID;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;

                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_NODE_ID:
                        {
                            oData = (object)this.NodeID;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;

                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_PRODUCT_STR:
                        {
                            // The string is sent without trailing zero bytes. Decoding strips
                            // trailing zeros, so a value round-trips unless it itself ends in NUL
                            // characters.
                            byte[] butd = System.Text.Encoding.UTF8.GetBytes(ProductString);
                            oData = (object)butd;

                            AType = eAttributeTypes.ZCL_CHAR_STRING_ATTRIBUTE_TYPE;
                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_FW_VER:
                        {
                            oData = (object)this.LockFWVersion;
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;

                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_AVR_VER:
                        {
                            oData = (object)this.AVRVersion;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;

                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_AVRBOOT_VER:
                        {
                            oData = (object)this.AVRBootVersion;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;

                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_EMBER_VER:
                        {
                            oData = (object)this.EmberVersion;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;

                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_LOCK_BOOT_VER:
                        {
                            oData = (object)this.LockBootVersion;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;

                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_CFG_TIME:
                        {
                            // The DateTime is converted back to a 32-bit ZCL time value, the
                            // reverse of the decode step.
                            oData = (object)DHSP.ConvertDateTimeToZCL(this.ConfigTimeStamp);
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;

                            break;
                        }

                    case eLockIdentificationAttributes.ESGIP_LOCK_ID_ZIGBEE_MAC:
                        {
                            // The working array itself is handed out, not a copy.
                            oData = this.ZigBeeMAC;
                            AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;

                            break;
                        }

                    default:
                        {
                            // An unhandled ID returns false and leaves oData and AType as the
                            // caller passed them.
                            ret = false;
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                ret = false;

                throw new Exception("XDHSP_LockIdentification:MapToAttributs failed: ", ex);
            }

            return ret;
        }

    };
}
