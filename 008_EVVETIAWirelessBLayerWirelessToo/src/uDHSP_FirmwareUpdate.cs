/*
 * Represents one firmware-update message for the wireless DHSP layer and converts it to and from
 * two forms: JSON through DataContractJsonSerializer, and a binary attribute stream. SetData
 * copies the payload and stores its CRC32, which is then sent in the CRC attribute.
 * XSerializeAttributes walks a fixed list of attribute IDs and asks MapToAttributs for each value
 * and type. It frames each attribute as a little-endian ID, a type byte and the encoded data, then
 * ends the stream with an end-of-stream record. MapFromAttributs decodes received attributes back
 * into the fields. For the three lock-programming actions the outgoing data carries a timestamp in
 * front of the payload, which MapFromAttributs strips as 4 bytes, so the action must be decoded
 * before the data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Json;

using EVVETIA.Wireless.BLayer.WirelessTools;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Marked for data-contract serialization; the DataMember members declared below appear in the
    /// JSON of JsonSerialization under the names given there.
    /// </summary>
    [Serializable]
    [DataContract(Name = ("uDHSP_FirmwareUpdate"))]
    public class uDHSP_FirmwareUpdate : uDHSP
    {

        /// <summary>
        /// Stored as one byte: MapToAttributs sends it as an unsigned 8-bit attribute and
        /// MapFromAttributs reads one byte back. Lock_Programming_Full,
        /// Lock_Programming_Differential and Lock_Programming_Differential_New are the only values
        /// that give the data attribute a timestamp prefix.
        /// </summary>
        public enum UpdateActions : Byte
        {
            Enc2_Firmware_File              = 0,        // This action indicates sending an encoded 2 firmware file.
            Lock_Programming_Full           = 1,        // This action indicates sending a full lock binary file.
            Lock_Programming_Differential   = 2,        // This action indicates sending a differential lock binary file.
            // Reserved	CLEAR action that goes to EASANode and will clear the whole Flash under EASANode's control.
            // Clear All action clears all contents of the flash for both the Firmware Update Application as well as the EFR32 image.
            Clear_All                       = 0x10,  
            // More sophisticated anti-replay mechanism
            Lock_Programming_Differential_New = 0x20,
            // When a lock binary file download completes, the flash writing operation will be now initiated.
            // Then upon completing the flash writing operation, EASANode will delete the lock binary file.
            Download_completed              = 100,       
            // When the lock binary file transfer fails, a lock binary file containing invalid data
            // will be sent to trigger the lock binary verification failure.
            // Then	the EASANode will delete this invalid lock binary file from flash memory.
            Clear_Firmware_Store            = 101,
            // Actions without a lock binary file
            NoAction                        = 0x30,
            Verification                    = 0x31,
            Automatic_Verification          = 0x32,
            FirmwareVersionRequest          = 0x33,
            RestartModule                   = 0x34,
            StartUpgrade                    = 102,
            BackToApplication               = 103,
            Validate                        = 104,
            Invalid                         = 0xFF
        } // enum UpdateActions

        /// <summary>
        /// Attribute IDs mapped by this message, and the values ClassAttributeEnumType returns. The
        /// transaction ID 0xF000 is not a member, so both mapping methods test for it before their
        /// switch. XSerializeAttributes emits them in list order (action, transaction ID, node ID,
        /// CRC, data), not numeric order.
        /// </summary>
        public enum eFirmwareUpdateAttributes
        {
            ESGIP_FW_UPDATE_ACTION      = 0x0400,    // 0x0400 ET_ATTRIBUTE_SERVICE_ACTION
            ESGIP_FW_NODE_ID            = 0x0401,    // 0x0401 Node ID if target is not gateway
            ESGIP_FW_CONFIG_BLOB_CRC32  = 0xf001,    // 0xF001 CRC32 of firmware file
            ESGIP_FW_FIRMWARE_DATA      = 0x0402,    // 0x0402
        }

        /// <summary>
        /// Carried only in JSON; neither MapToAttributs nor MapFromAttributs maps it, so it never
        /// reaches the binary attribute stream.
        /// </summary>
        private UInt16 m_DoorID;                                     // Target door ID (not wireless endpoint)
        [DataMember(Name = ("DoorID"))]
        public UInt16 DoorID { get { return m_DoorID; } set { m_DoorID = value; } }

        /// <summary>
        /// Must already hold the right action whenever the data attribute is mapped in either
        /// direction, since it decides whether a timestamp is prepended or stripped.
        /// </summary>
        public UpdateActions m_UpdateAction;
        [DataMember(Name = ("UpdateAction"))]
        public UpdateActions UpdateAction { get { return m_UpdateAction; } set { m_UpdateAction = value; } }

        /// <summary>
        /// Holds the payload without any timestamp prefix and is exposed as FirmwareData. An object
        /// made by JsonDeserialization skips the constructor, so if the JSON has no FirmwareData
        /// this stays null instead of holding the placeholder.
        /// </summary>
        private byte[] m_LockCfgData;
        /// <summary>
        /// Set from the payload by SetData or decoded from the CRC attribute by MapFromAttributs;
        /// it is not recomputed when FirmwareData is assigned directly.
        /// </summary>
        private UInt32 m_BlobCRC32;
        /// <summary>
        /// EmitDefaultValue false leaves CRC32 out of the JSON when it is 0, and FirmwareData out
        /// when it is null.
        /// </summary>
        [DataMember(Name = ("CRC32"), EmitDefaultValue = false)]
        public UInt32 CRC32 { get { return m_BlobCRC32; } set { m_BlobCRC32 = value; } }

        /// <summary>
        /// The setter stores the given array reference as is; unlike SetData it neither copies it
        /// nor updates CRC32.
        /// </summary>
        [DataMember(Name = ("FirmwareData"), EmitDefaultValue = false)]
        public byte[] FirmwareData { get { return m_LockCfgData; } set { m_LockCfgData = value; } }


        /// <summary>
        /// Returns the attribute values of this message class
        /// </summary>
        /// <returns></returns>
        protected override Array ClassAttributeEnumType()
        {
            // The variable only supplies the enum type; Enum.GetValues then returns all four
            // eFirmwareUpdateAttributes values, whose string form the catch blocks of
            // XSerializeAttributes put into their messages.
            eFirmwareUpdateAttributes attribute = eFirmwareUpdateAttributes.ESGIP_FW_UPDATE_ACTION;
            return Enum.GetValues(attribute.GetType());
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="eMessageID"></param>
        /// <param name="eWTech"></param>
        public uDHSP_FirmwareUpdate(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech)
            : base(eMessageID, eWTech)
        {
            // Init only forwards to the base class.
            Init(eWTech);
            // Gives the data attribute a payload before SetData is ever called; CRC32 stays 0
            // until then.
            m_LockCfgData = new byte[1];
            m_LockCfgData[0] = 0;       //Spec 4.1.4 requires 0x00 as placeholder
        }

        /// <summary>
        /// Initialize first items of class. m_wTech belongs to base class. 
        /// </summary>
        /// <param name="eWTech"></param>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }


        /// <summary>
        /// Sets data
        /// </summary>
        /// <param name="LockCfgData"></param>
        public void SetData(byte[] LockCfgData)
        {
            // A null argument is ignored, leaving the previous payload and CRC32 unchanged.
            if (LockCfgData != null)
            {
                // Copies into a new array so later changes to the caller's array cannot alter the
                // stored payload or make the stored CRC stale.
                m_LockCfgData = new byte[LockCfgData.Length];
                LockCfgData.CopyTo(m_LockCfgData, 0);
                // The CRC uses seed 0 and covers the payload alone, without the timestamp
                // MapToAttributs may prepend.
                m_BlobCRC32 = CRCFirmware32.computeCRC32(
                    0,
                    ref m_LockCfgData);
            }
        }

        /// <summary>
        /// Serialize class to JSON string format
        /// </summary>
        /// <returns></returns>
        public string JsonSerialization()
        {
            string stringJsonSer = String.Empty;
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Uses the runtime type, so the data members of a derived instance are written
                    // too.
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(this.GetType());
                    serializer.WriteObject(stream, this);
                    // The serializer writes UTF-8 to the stream by default, so the bytes are
                    // decoded as UTF-8.
                    stringJsonSer = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Any serializer failure is rethrown with the original kept as InnerException.
                throw new Exception("uDHSP_FirmwareUpdate:JsonSerialization failed: ", ex);
            }
            return stringJsonSer;
        }

        /// <summary>
        /// Deserialize class from JSON string
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static uDHSP_FirmwareUpdate JsonDeserialization(string jsonString)
        {
            uDHSP_FirmwareUpdate obj_ret = null;
            try
            {
                // Sizes the buffer to the exact UTF-8 byte count; a null jsonString throws here
                // and is rethrown wrapped.
                byte[] array = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                System.Text.Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, array, 0);
                using (MemoryStream ms = new MemoryStream(array))
                {
                    DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(uDHSP_FirmwareUpdate));
                    // Members missing from the JSON keep their default values (null or 0); text
                    // that does not match this contract makes the read fail, and the catch wraps
                    // that failure.
                    obj_ret = (uDHSP_FirmwareUpdate)serializer.ReadObject(ms);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_FirmwareUpdate:JsonDeserialization failed: ", ex);
            }
            return obj_ret;
        }

        /// <summary>
        /// Description:    Determine which items are to be xmitted
        /// Parameters:
        /// Returns:        none
        /// </summary>        
        protected override int GetMessageItemCT()
        {
            // One item, so the outer loop in XSerializeAttributes runs once, with nMsgNumber 0,
            // and builds a single attribute block before the terminator.
            int iItemCount = 1;
            return iItemCount;
        }


        // Next two methods should be implemented for every uDHSP class

        /// <summary>
        /// Map from Attributs method
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            bool bRet = true;
            try
            {
                // Decoded with the size and type of TransactionID, then converted back to UInt32.
                if (0xF000 == ID)
                {
                    byte[] arrayIn = (byte[])oData;
                    object oOut = TransactionID;
                    uDHSP.DeSerialize(ref arrayIn, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref oOut);
                    TransactionID = Convert.ToUInt32(oOut);
                    bRet = true;
                }
                else
                    switch (ID)
                    {
                        // The decoded byte is cast to UpdateActions without a range check, so
                        // unknown byte values are kept as they are.
                        case (UInt16)eFirmwareUpdateAttributes.ESGIP_FW_UPDATE_ACTION:
                            {
                                byte[] arrayIn = (byte[])oData;
                                byte temp = 0;
                                object oOut = temp;
                                uDHSP.DeSerialize(ref arrayIn, Marshal.SizeOf(temp), temp.GetType(), ref oOut);
                                m_UpdateAction = (UpdateActions)Convert.ToByte(oOut);
                                break;
                            }
                        // Reads the sender's CRC32 as a 32-bit unsigned value; it is only stored,
                        // not checked against the payload.
                        case (UInt16)eFirmwareUpdateAttributes.ESGIP_FW_CONFIG_BLOB_CRC32:
                            {
                                byte[] arrayIn = (byte[])oData;
                                object oOut = m_BlobCRC32;
                                uDHSP.DeSerialize(ref arrayIn, Marshal.SizeOf(m_BlobCRC32), m_BlobCRC32.GetType(), ref oOut);
                                m_BlobCRC32 = Convert.ToUInt32(oOut);
                                break;
                            }
                        // The result depends on UpdateAction at this moment. With a
                        // lock-programming action the first 4 bytes are dropped; otherwise the
                        // whole array is copied. Example: 104 received bytes with
                        // Lock_Programming_Full give a 100-byte payload.
                        case (UInt16)eFirmwareUpdateAttributes.ESGIP_FW_FIRMWARE_DATA:
                            {
                                byte[] arrayIn = (byte[])oData;
                                int iStamp = (UpdateAction == UpdateActions.Lock_Programming_Full || UpdateAction == UpdateActions.Lock_Programming_Differential || UpdateAction == UpdateActions.Lock_Programming_Differential_New) ? 4 : 0;   // timestamp MapToAttributs puts before lock programming data
                                // With a lock-programming action and fewer than 4 received bytes
                                // the size is negative, so new throws OverflowException, and the
                                // catch rethrows it wrapped.
                                m_LockCfgData = new byte[arrayIn.Length - iStamp];   //Reformat from Zigbee payload.               
                                Array.Copy(arrayIn, iStamp, m_LockCfgData, 0, m_LockCfgData.Length);
                                break;
                            }
                        // Decodes a 2-byte unsigned node ID into m_NodeID.
                        case (UInt16)eFirmwareUpdateAttributes.ESGIP_FW_NODE_ID:
                            {
                                byte[] arrayIn = (byte[])oData;
                                ushort temp = 0;
                                object oOut = temp;
                                uDHSP.DeSerialize(ref arrayIn, Marshal.SizeOf(temp), temp.GetType(), ref oOut);
                                m_NodeID = Convert.ToUInt16(oOut);
                                break;
                            }
                        // Unknown IDs are ignored and still report success.
                        default:
                            break;
                    } // switch
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("uDHSP_FirmwareUpdate:MapFromAttributs failed: ", ex);
            }
            return bRet;
        } // MapFromAttributs


        /// <summary>
        /// Description:    Map class items to DHSP attributes
        /// Parameters:     Item's reference, attribute type reference
        /// Returns:        Status
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="oData"></param>
        /// <param name="AType"></param>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            // Starts false so an unknown ID returns false, and XSerializeAttributes then leaves
            // that ID out.
            bool bRet = false;
            try
            {
                // The transaction ID goes out as an unsigned 32-bit attribute.
                if (ID == 0xF000)
                {
                    oData = TransactionID;
                    AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                    bRet = true;
                }
                else
                    switch ((eFirmwareUpdateAttributes)ID)
                    {
                        case eFirmwareUpdateAttributes.ESGIP_FW_UPDATE_ACTION:
                            // The enum's byte value is boxed as UInt16 while the type says 8-bit;
                            // XSerializeAttributes takes the written length from the type, not
                            // from the boxed value.
                            oData = (UInt16)(byte)UpdateAction;
                            AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                            bRet = true;
                            break;
                        case eFirmwareUpdateAttributes.ESGIP_FW_NODE_ID:
                            oData = m_NodeID;
                            AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                            bRet = true;
                            break;
                        case eFirmwareUpdateAttributes.ESGIP_FW_CONFIG_BLOB_CRC32:
                            oData = m_BlobCRC32;
                            AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                            bRet = true;
                            break;
                        case eFirmwareUpdateAttributes.ESGIP_FW_FIRMWARE_DATA:
                            // Only these three actions get a timestamp in front of the payload.
                            // MapFromAttributs strips 4 bytes for the same three, so the two lists
                            // must stay identical.
                            if (UpdateAction == UpdateActions.Lock_Programming_Full ||
                                UpdateAction == UpdateActions.Lock_Programming_Differential ||
                                UpdateAction == UpdateActions.Lock_Programming_Differential_New)
                            {
                                // The timestamp is the current local time in the form returned by
                                // DHSP.ConvertDateTimeToZCL, turned into bytes in the machine's
                                // byte order by BitConverter.
                                byte[] arrayTimestamp = BitConverter.GetBytes(DHSP.ConvertDateTimeToZCL(DateTime.Now));
                                // Builds a new buffer of timestamp then payload; m_LockCfgData
                                // itself is left unchanged, so each call gets a fresh prefix with
                                // the time of that call.
                                byte[] bufferNew = new byte[m_LockCfgData.Length + arrayTimestamp.Length];
                                System.Buffer.BlockCopy(arrayTimestamp, 0, bufferNew, 0, arrayTimestamp.Length);
                                System.Buffer.BlockCopy(m_LockCfgData, 0, bufferNew, arrayTimestamp.Length, m_LockCfgData.Length);
                                oData = bufferNew;
                            }
                            else
                            {
                                // Other actions send the stored array as is, including the
                                // one-byte placeholder from the constructor.
                                oData = m_LockCfgData;
                            }
                            // This type decides, through GetAttributeLength, which length-prefixed
                            // layout XSerializeAttributes uses for the data.
                            AType = eAttributeTypes.EPLEX_CUSTOM_BLOB_ATTRIBUTE_TYPE;
                            bRet = true;
                            break;
                        default:
                            break;
                    } // switch
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("uDHSP_FirmwareUpdate:MapToAttributs failed: ", ex);
            }
            return bRet;
        } // MapToAttributs

        /// <summary>
        /// GrandTotalNumberOfAttributs (Multi Segment messages only)
        /// </summary>
        /// <param name="GrandTotalNumberOfAttributs"></param>
        /// <returns></returns>
        public override byte[] XSerializeAttributes(ref UInt16 GrandTotalNumberOfAttributs)
        {
            byte[] aRet = null;
            try
            {
                // Sum of all item lengths; it sizes the output buffer and marks where the
                // terminator goes.
                uint dwMessageContentLength = 0;                    // attribute total length
                int nMessageItems = GetMessageItemCT();             // get # of items (messages)
                uint nItemLength = 0;                               // Item attribute total length
                // Collects one byte array per message item.
                ArrayList attrArray = new ArrayList(128);           // dynamic array of result byte arrays

                for (ushort nMsgNumber = 0; nMsgNumber < nMessageItems; nMsgNumber++)
                {
                    nItemLength = 0;

                    // per Spec 4.6.1
                    List<ushort> ListAttribs = new List<ushort>() { (ushort)eFirmwareUpdateAttributes.ESGIP_FW_UPDATE_ACTION, 0xF000, 
                        (ushort)eFirmwareUpdateAttributes.ESGIP_FW_NODE_ID,
                        (ushort)eFirmwareUpdateAttributes.ESGIP_FW_CONFIG_BLOB_CRC32,
                        (ushort)eFirmwareUpdateAttributes.ESGIP_FW_FIRMWARE_DATA};
                    // Sized for every listed ID, but only the first iAttribCount entries are
                    // filled, because IDs that MapToAttributs rejects are skipped.
                    MESSAGE_CLASS_ATTRIBUTES[] arrClassAttributes = new MESSAGE_CLASS_ATTRIBUTES[ListAttribs.Count];
                    uint iAttribCount = 0;

                    for (int i = 0; i < ListAttribs.Count; i++)
                    {
                        UInt16 wAttribId = ListAttribs[i];
                        Object oData = null;
                        eAttributeTypes AType = eAttributeTypes.ZCL_UNKNOWN_ATTRIBUTE_TYPE;

                        // nMsgNumber is passed as the index, though neither mapping method in this
                        // class reads it.
                        if (MapToAttributs(wAttribId, ref oData, ref AType, nMsgNumber))
                        {
                            // The result is either a non-negative fixed size or a negative code
                            // that selects one of the length-prefixed layouts below; any other
                            // value throws.
                            short sAttrLen = Convert.ToInt16(ZigbeeAttribute.GetAttributeLength(AType));
                            if (sAttrLen >= 0)
                            {
                                //Build part of the buffer for THIS message item
                                nItemLength += Convert.ToUInt32(3 + sAttrLen);
                                // Fixed layout: a 2-byte ID, a 1-byte type, then n data bytes, so
                                // a 4-byte type makes a 7-byte record.
                                arrClassAttributes[iAttribCount].BinAttribute = new byte[3 + sAttrLen];
                                // The ID is stored little-endian, so 0x0400 becomes 00 04 and
                                // 0xF001 becomes 01 F0.
                                arrClassAttributes[iAttribCount].BinAttribute[1] = (byte)((uint)wAttribId >> 8);
                                arrClassAttributes[iAttribCount].BinAttribute[0] = (byte)((uint)wAttribId & 0xFF);
                                arrClassAttributes[iAttribCount].BinAttribute[2] = (byte)AType;
                                // A zero-length type writes only the three header bytes.
                                if (sAttrLen > 0)
                                {
                                    // Serialize is asked for sAttrLen bytes, and the loop copies
                                    // that many after the header.
                                    byte[] dataBytes = Serialize(oData, sAttrLen);
                                    for (int iByteCount = 0; iByteCount < sAttrLen; iByteCount++)
                                    {
                                        arrClassAttributes[iAttribCount].BinAttribute[3 + iByteCount] =
                                            dataBytes[iByteCount];
                                    }
                                } // if sAttrLen
                            }
                            else if (sAttrLen == -1)
                            {
                                // Layout -1: one length byte follows the type, and null data
                                // counts as length 0.
                                byte[] dataBytes = (byte[])oData;
                                if (dataBytes == null)
                                {
                                    sAttrLen = 0;
                                }
                                else
                                {
                                    sAttrLen = (short)dataBytes.Length;
                                }
                                //Build part of the buffer for THIS message item
                                nItemLength += (uint)(4 + sAttrLen);
                                // The record is 4 plus the data length; 10 data bytes give 14
                                // bytes: ID, type, length byte, data.
                                arrClassAttributes[iAttribCount].BinAttribute = new byte[4 + sAttrLen];
                                arrClassAttributes[iAttribCount].BinAttribute[1] = (byte)((uint)wAttribId >> 8);
                                arrClassAttributes[iAttribCount].BinAttribute[0] = (byte)((uint)wAttribId & 0xFF);
                                arrClassAttributes[iAttribCount].BinAttribute[2] = (byte)AType;
                                arrClassAttributes[iAttribCount].BinAttribute[3] = (byte)sAttrLen;

                                for (int iByteCount = 0; iByteCount < sAttrLen; iByteCount++)
                                {
                                    arrClassAttributes[iAttribCount].BinAttribute[4 + iByteCount] = dataBytes[iByteCount];
                                }
                            }
                            else if (sAttrLen == -2)
                            {
                                // Layout -2: a length the size of a uint follows the type, and
                                // null data counts as length 0.
                                byte[] dataBytes = (byte[])oData;
                                uint iLength = 0;
                                if (dataBytes == null)
                                {
                                    iLength = 0;
                                }
                                else
                                {
                                    iLength = (uint)dataBytes.Length;
                                }
                                //Build part of the buffer for THIS message item
                                uint all = (uint)(7 + iLength);
                                // all is 2 ID bytes + 1 type byte + 4 length bytes + data, so 10
                                // data bytes give 17.
                                nItemLength += all;
                                arrClassAttributes[iAttribCount].BinAttribute = new byte[all];
                                arrClassAttributes[iAttribCount].BinAttribute[1] = (byte)((uint)wAttribId >> 8);
                                arrClassAttributes[iAttribCount].BinAttribute[0] = (byte)((uint)wAttribId & 0xFF);
                                arrClassAttributes[iAttribCount].BinAttribute[2] = (byte)AType;
                                object obLength = iLength;
                                // The length is serialized to Marshal.SizeOf(uint), which is 4
                                // bytes, and the data starts right after it at offset 3 + 4.
                                byte[] arrayLength = Serialize(obLength, Marshal.SizeOf(iLength));

                                for (int iByteCount = 0; iByteCount < arrayLength.Length; iByteCount++)
                                {
                                    arrClassAttributes[iAttribCount].BinAttribute[3 + iByteCount] = arrayLength[iByteCount];
                                }
                                for (int iByteCount = 0; iByteCount < (Int64)iLength; iByteCount++)
                                {
                                    arrClassAttributes[iAttribCount].BinAttribute[3 + arrayLength.Length + iByteCount] = dataBytes[iByteCount];
                                }
                            }
                            else if (sAttrLen == -3)
                            {
                                // Layout -3: a 2-byte length follows the type, so 10 data bytes
                                // give a 15-byte record (5 + 10).
                                byte[] dataBytes = (byte[])oData;
                                uint mulen = 0;
                                if (dataBytes == null)
                                {
                                    mulen = 0;
                                }
                                else
                                {
                                    mulen = (uint)dataBytes.Length;
                                }
                                //Build part of the buffer for THIS message item
                                uint all = (uint)(5 + mulen);
                                nItemLength += all;
                                arrClassAttributes[iAttribCount].BinAttribute = new byte[all];
                                arrClassAttributes[iAttribCount].BinAttribute[1] = (byte)((uint)wAttribId >> 8);
                                arrClassAttributes[iAttribCount].BinAttribute[0] = (byte)((uint)wAttribId & 0xFF);
                                arrClassAttributes[iAttribCount].BinAttribute[2] = (byte)AType;
                                object obLength = mulen;
                                // Only two bytes of the uint length are requested from Serialize.
                                byte[] arrayLength = Serialize(obLength, 2);

                                for (int iByteCount = 0; iByteCount < arrayLength.Length; iByteCount++)
                                {
                                    arrClassAttributes[iAttribCount].BinAttribute[3 + iByteCount] = arrayLength[iByteCount];
                                }
                                for (int iByteCount = 0; iByteCount < mulen; iByteCount++)
                                {
                                    arrClassAttributes[iAttribCount].BinAttribute[3 + arrayLength.Length + iByteCount] = dataBytes[iByteCount];
                                }
                            }
                            else
                            {
                                // Any other length code stops serialization, and the outer catch
                                // wraps this exception again.
                                throw new Exception("FirmwareUpdate - XSerializeAttributes() Error - attribute type not defined:" + AType.ToString());
                            }
                            // Counts only mapped attributes, so the compacting loop and the grand
                            // total both skip rejected IDs.
                            iAttribCount++;
                        } // if mapToAttrib
                    } // for (int i = 0; i < ListAttribs.Count; i++)

                    // Consolidate attributes into one item
                    byte[] aBytes = new byte[nItemLength];                  // array to hold current item (message)
                    // Joins the records in list order without gaps; nItemLength is the sum of
                    // their lengths, so aBytes is filled exactly.
                    int curPos = 0;
                    for (int i = 0; i < iAttribCount; i++)
                    {
                        arrClassAttributes[i].BinAttribute.CopyTo(aBytes, curPos);
                        curPos += arrClassAttributes[i].BinAttribute.Length;
                    }
                    attrArray.Add(aBytes);
                    dwMessageContentLength += nItemLength;
                    // GrandTotalNumberOfAttributs is added to, not reset, so the caller's starting
                    // value carries into the total.
                    GrandTotalNumberOfAttributs +=
                        Convert.ToUInt16(iAttribCount);
                } // for (int nMsgNumber = 0; nMsgNumber < nMessageItems; nMsgNumber++)

                // End of serialization
                int dwTrailingThreeBytes = 0;
                // Room for the end-of-stream record: three header bytes plus whatever
                // GetAttributeLength gives for the no-data type; only the first three are written
                // below.
                dwTrailingThreeBytes = 3 + ZigbeeAttribute.GetAttributeLength(eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE);
                aRet = new byte[dwMessageContentLength + dwTrailingThreeBytes];

                int pos1 = 0;
                for (int i = 0; i < attrArray.Count; i++)
                {
                    byte[] t1 = (byte[])attrArray[i];

                    if (t1 != null)
                    {
                        // Checks each copy so the items never spill into the terminator area.
                        if ((pos1 + (int)t1.Length) <= dwMessageContentLength)
                        {
                            t1.CopyTo(aRet, pos1);
                            pos1 += t1.Length;
                        }
                        else
                            throw new Exception("Serializing attributes - length exceeds target.");
                    }
                    else
                        throw new Exception("Serializing attributes - Array Item is null.");
                }

                // The terminator uses the global end-of-stream attribute ID, written little-endian
                // like the other IDs, with a zero in the type position.
                UInt16 usTerminus = Convert.ToUInt16(eGlobalAttributes.ESGIP_MSG_EOS);
                aRet[dwMessageContentLength + 1] = (byte)(usTerminus >> 8);
                aRet[dwMessageContentLength] = (byte)(usTerminus & 0xFF);
                aRet[dwMessageContentLength + 2] = 0x00;
                dwMessageContentLength += 3;
                // The terminator counts as one more attribute in the total.
                GrandTotalNumberOfAttributs +=
                    (ushort)1;
            }
            catch (NotImplementedException notimp)
            {
                // Both catches put the string form of ClassAttributeEnumType() in the message and
                // keep the original as InnerException; this branch differs only in catching
                // NotImplementedException.
                throw new Exception("uDHSP:FirmwareUpdate XSerializeAttribute failed" +
                    "Attribute Type:" + ClassAttributeEnumType().ToString() + ": ", notimp);
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP:FirmwareUpdate XSerializeAttribute failed" +
                        "Attribute Type:" + ClassAttributeEnumType().ToString() + ": ", ex);

            }
            return aRet;
        } // XSerialize

    } // uDHSP_FirmwareUpdate
}
