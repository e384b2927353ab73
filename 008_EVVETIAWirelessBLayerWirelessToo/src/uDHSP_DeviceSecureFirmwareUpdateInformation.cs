/*
 * Holds a device's secure firmware update details (device ID, family ID, product ID and a version
 * byte array) as a uDHSP message, which can be rebuilt from a binary attribute buffer or converted
 * to and from JSON. Deserialize walks the buffer record by record and hands each payload to
 * MapFromAttributs, which stores it in the matching property. It also checks the CRC32 carried in
 * attribute 61441 against all bytes that precede that record. MapToAttributs goes the other way,
 * giving each attribute's value and ZCL type. CopyToBase and the JSON methods work through
 * reflection and DataContractJsonSerializer on the DataMember properties.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Reflection;
using System.Runtime.InteropServices;



namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Each piece of data is reachable both as an attribute ID from
    /// eDeviceSecureFirmwareUpdateInformationAttributes and as a DataMember property used for JSON.
    /// </summary>
    [Serializable]
    [DataContract(Name = "uDHSP_DeviceSecureFirmwareUpdateInformation")]
    public class uDHSP_DeviceSecureFirmwareUpdateInformation : uDHSP
    {
        private UInt16 m_InternalDeviceID;
        /// <summary>
        /// The attribute IDs that MapFromAttributs and MapToAttributs handle; a raw UInt16 ID is
        /// cast to this enum, so any value outside 1 to 4 falls to their default branch.
        /// </summary>
        public enum eDeviceSecureFirmwareUpdateInformationAttributes
        {
            ESGIP_Device_Secure_FW_Info_DeviceID = 1,
            ESGIP_Device_Secure_FW_Info_FamilyID = 2,
            ESGIP_Device_Secure_FW_Info_ProductID = 3,
            ESGIP_Device_Secure_FW_Info_Version = 4
        };
        private UInt16 m_FirmwareFamilyID;
        private UInt16 m_FirmwareProductID;
        /// <summary>
        /// Starts as four zero bytes, but MapFromAttributs replaces it with the received payload
        /// array, so its length follows the wire data.
        /// </summary>
        private Byte[] m_FirmwareVersion = new Byte[4];

        /// <summary>
        /// Gives the base class every value of the attribute enum; the local variable is used only
        /// to reach the enum's type.
        /// </summary>
        protected override System.Array ClassAttributeEnumType()
        {
            eDeviceSecureFirmwareUpdateInformationAttributes enumtype = eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_DeviceID;
            return System.Enum.GetValues(enumtype.GetType());
        }


        /// <summary>
        /// With EmitDefaultValue false, an ID of 0 is left out of the JSON, and it reads back as 0
        /// anyway.
        /// </summary>
        [DataMember(Name = "InternalDeviceID", EmitDefaultValue = false)]
        public UInt16 InternalDeviceID
        {
            get { return m_InternalDeviceID; }

            set { m_InternalDeviceID = value; }
        }
        [DataMember(Name = "DeviceFirmwareFamilyID", EmitDefaultValue = false)]
        public UInt16 DeviceFirmwareFamilyID
        {
            get { return m_FirmwareFamilyID; }

            set { m_FirmwareFamilyID = value; }
        }
        [DataMember(Name = "DeviceFirmwareProductID", EmitDefaultValue = false)]
        public UInt16 DeviceFirmwareProductID
        {
            get { return m_FirmwareProductID; }

            set { m_FirmwareProductID = value; }
        }
        /// <summary>
        /// A null array is left out of the JSON.
        /// </summary>
        [DataMember(Name = "DeviceFirmwareVersion", EmitDefaultValue = false)]
        public byte[] DeviceFirmwareVersion
        {
            get { return m_FirmwareVersion; }

            set { m_FirmwareVersion = value; }
        }

        /// <summary>
        /// The base constructor runs first, then Init, which here only forwards to base.Init.
        /// </summary>
        public uDHSP_DeviceSecureFirmwareUpdateInformation(eMultiSegmentMessageClass eMessageID, eWirelessTechnology eWTech) : base(eMessageID, eWTech)
        {
            Init(eWTech);
        }
        protected override void Init(  eWirelessTechnology eWTech)
        {
            base.Init( eWTech);
        }
        #region Serialization

        /// <summary>
        /// Returns false when a length prefix is cut off, a payload runs past the end, or a typed
        /// non-array attribute has no payload. A CRC mismatch or a conversion failure throws
        /// instead, wrapped by the outer catch.
        /// </summary>
        public Boolean Deserialize(Byte[] RecvBuf)
        {
            Boolean bRet = true;
            try
            {
                int iPos = 0;
                UInt16 pIndex = 0;
                int LastPos = iPos;

                Byte[] Header = new Byte[2];
                Byte AttrType = 0;
                UInt16 AttrID = 0;

                // Each record needs at least a 2-byte ID and a 1-byte type, so one or two trailing
                // bytes end the loop without error.
                while (iPos + 3 <= RecvBuf.Length)//read out all Attributes
                {
                    Boolean IsArrayAttribut = false;
                    // The start of the current record; if this record carries the CRC, LastPos is
                    // the number of bytes the CRC covers.
                    LastPos = iPos;
                    Header[0] = RecvBuf[iPos];
                    Header[1] = RecvBuf[iPos + 1];
                    AttrType = RecvBuf[iPos + 2];
                    iPos = iPos + 3;

                    object oConv = AttrID;
                    // The two header bytes become the UInt16 attribute ID through the base
                    // DeSerialize, which decides the byte order.
                    DeSerialize(ref Header, Header.Length, AttrID.GetType(), ref oConv);
                    AttrID = Convert.ToUInt16(oConv);

                    Byte[] oData = null;//init if empty
                    // A non-negative result is a fixed payload size. -1, -2 and -3 mean the size
                    // comes from a 1-, 4- or 2-byte prefix read below.
                    int iLength = ZigbeeAttribute.GetAttributeLength((eAttributeTypes)AttrType);
                    switch (iLength)
                    {
                        case -1://array
                            // Example: a prefix byte of 0x05 means five payload bytes follow. A
                            // prefix of 0 marks an empty array, which is skipped further down
                            // rather than failing the parse.
                            iLength = Convert.ToInt16(RecvBuf[iPos]);
                            iPos++;
                            if (iLength == 0)
                            {
                                IsArrayAttribut = true;
                            }
                            break;
                        case -2://long array
                            if (iPos + 4 <= RecvBuf.Length)
                            {
                                // BitConverter reads in machine byte order; a negative value
                                // leaves iLength not positive, so no payload is read.
                                iLength = BitConverter.ToInt32(RecvBuf, iPos);
                                iPos = iPos + 4;
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        case -3:
                            if (iPos + 2 <= RecvBuf.Length)
                            {
                                iLength = BitConverter.ToUInt16(RecvBuf, iPos);
                                iPos = iPos + 2;
                            }
                            else
                            {
                                return false;
                            }
                            break;
                        default:
                            break;
                    }

                    // Example: a fixed length of 2 with iPos at 3 in a 5-byte buffer passes the
                    // check, copies bytes 3 and 4, and leaves iPos at 5, which ends the loop.
                    if (iLength > 0)
                    {
                        if (iLength > RecvBuf.Length - iPos)
                        {
                            return false;
                        }
                        Byte[] Parm = new Byte[iLength];
                        for (int i = 0; i < iLength; i++)
                        {
                            if (iPos < RecvBuf.Length)
                            {
                                Parm[i] = RecvBuf[iPos];
                                iPos++;
                            }
                            else
                            {
                                return false;
                            }
                        }
                        oData = Parm;
                    }
                    // Counts records starting from 1; the count goes to MapFromAttributs and to
                    // the completion call after the loop.
                    pIndex++;
                    // The CRC record is checked but never passed to MapFromAttributs.
                    // Convert.ToUInt32 on a byte array throws InvalidCastException, so the value
                    // is normally read by BitConverter from the first four payload bytes.
                    if (61441 == AttrID)
                    {
                        UInt32 SendedCRCValue = 0;
                        try
                        {
                            SendedCRCValue = Convert.ToUInt32(oData);
                        }
                        catch (InvalidCastException)
                        {
                            try
                            {
                                SendedCRCValue = BitConverter.ToUInt32(oData, 0);
                            }
                            catch (Exception e)
                            {
                                bRet = false;
                                throw new Exception("uDHSP_DeviceSecureFirmwareUpdateInformation:Deserialize BitConverter failed to convert oData to UInt32: " + e.ToString());
                            }
                        }
                        catch (Exception e)
                        {
                            bRet = false;
                            throw new Exception("uDHSP_DeviceSecureFirmwareUpdateInformation:Deserialize failed to convert oData to UInt32: " + e.ToString());
                        }
                        // Example: if the CRC record starts at offset 20, bytes 0 to 19 are hashed
                        // with a start value of 0. Records that come after the CRC record are
                        // still parsed but are not covered by it.
                        Byte[] CRCMSG = new Byte[LastPos];
                        for (int i = 0; i < LastPos; i++)
                        {
                            CRCMSG[i] = RecvBuf[i];
                        }

                        UInt32 CalculatedCRCValue = CRCFirmware32.computeCRC32(0, ref CRCMSG);
                        if (CalculatedCRCValue != SendedCRCValue)
                        {
                            throw new Exception("uDHSP_DeviceSecureFirmwareUpdateInformation:CRC32 does not match : Calculated =" + CalculatedCRCValue.ToString() + " Received=" + SendedCRCValue.ToString());
                        }

                    }
                    else
                    {
                        // An attribute of the no-data type is still mapped, with null data. A
                        // typed attribute without a payload fails the parse unless it was a
                        // zero-length array, which is skipped.
                        if ((AttrType != (Byte)eAttributeTypes.ZCL_NO_DATA_ATTRIBUTE_TYPE) && (oData == null))
                        {
                            if (IsArrayAttribut)
                            {
                                continue;
                            }
                            return false;
                        }

                        MapFromAttributs(AttrID, oData, pIndex);
                    }
                }
                // Runs only after every record has been consumed, passing null data and the final
                // record count through the same mapping path.
                MapFromAttributs((UInt16)eSmartEnergyAttributes.ESE_uDHSP_DecodingCompleted, null, pIndex);
            }
            catch (Exception e)
            {
                throw new Exception("uDHSP_DeviceSecureFirmwareUpdateInformation:Deserialize failed:", e);
            }
            return bRet;
        }

        /// <summary>
        /// Properties are read from OtherBase's runtime type and assigned by reference, so arrays
        /// such as DeviceFirmwareVersion end up shared between the two objects. A same-named
        /// property with a different type makes SetValue throw.
        /// </summary>
        public void CopyToBase(uDHSP OtherBase)
        {
            // Copies only properties that both types expose and that this type can write. The
            // PropertyInfo used for writing is taken from this type.
            foreach (PropertyInfo oProp in OtherBase.GetType().GetProperties())
            {
                PropertyInfo oMyProperty = GetType().GetProperty(oProp.Name);
                if (GetType().GetProperty(oProp.Name) != null)
                {
                    if (GetType().GetProperty(oProp.Name).CanWrite == true)
                    {
                        oMyProperty.SetValue(this, oProp.GetValue(OtherBase, null), null);
                    }
                }
            }
        }
        /// <summary>
        /// Only members marked as data members are written, and members at their default value are
        /// omitted as configured above.
        /// </summary>
        public string JsonSerialization()
        {
            String RetVal = String.Empty;
            try
            {
                using (MemoryStream oMemStream = new MemoryStream())
                {
                    DataContractJsonSerializer oObj = new DataContractJsonSerializer(this.GetType());
                    oObj.WriteObject(oMemStream, this);
                    // The serializer writes UTF-8, and JsonDeserialization reads it back as UTF-8.
                    RetVal = Encoding.UTF8.GetString(oMemStream.ToArray());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_DeviceSecureFirmwareUpdateInformation:JsonSerialization failed: ", ex);
            }
            return RetVal;
        }
        /// <summary>
        /// DataContractJsonSerializer does not run constructors or field initializers. Init is
        /// therefore not called, and m_FirmwareVersion stays null if the JSON has no
        /// DeviceFirmwareVersion.
        /// </summary>
        public static uDHSP_DeviceSecureFirmwareUpdateInformation JsonDeserialization(string jsonString)
        {
            uDHSP_DeviceSecureFirmwareUpdateInformation RetVal = null;
            try
            {
                // The buffer is sized to the UTF-8 byte count of the text.
                byte[] oData = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                // Fills exactly the buffer sized from the same string, with no spare bytes for the
                // serializer to read.
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, oData, 0);
                using (MemoryStream oMemStream = new MemoryStream(oData))
                {
                    DataContractJsonSerializer oObj = new DataContractJsonSerializer(typeof(uDHSP_DeviceSecureFirmwareUpdateInformation));
                    RetVal = oObj.ReadObject(oMemStream) as uDHSP_DeviceSecureFirmwareUpdateInformation;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("uDHSP_DeviceSecureFirmwareUpdateInformation:JsonDeserialization failed: ", ex);
            }
            return RetVal;
        }
        #endregion
        /// <summary>
        /// This message always reports one item.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            return 1;
        }
        /// <summary>
        /// TransactionID is checked before the attribute enum, and unknown IDs change nothing and
        /// still return true. The size passed to DeSerialize comes from Marshal.SizeOf: 4 bytes for
        /// the UInt32 transaction ID and 2 for each UInt16 field.
        /// </summary>
        protected override Boolean MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            Boolean bRet = true;
            try
            {
                if ((UInt16)eSmartEnergyAttributes.ESE_TransactionID == ID)
                {
                    Byte[] oValue = (Byte[])oData;
                    object oConv = TransactionID;
                    DeSerialize(ref oValue, System.Runtime.InteropServices.Marshal.SizeOf((UInt32)TransactionID), TransactionID.GetType(), ref oConv);
                    TransactionID = Convert.ToUInt32(oConv);
                    bRet = true;
                }
                else
                {
                    switch ((eDeviceSecureFirmwareUpdateInformationAttributes)ID)
                    {
                        case eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_DeviceID:
                            {
                                Byte[] oValue = (Byte[])oData;
                                object oConv = InternalDeviceID;
                                DeSerialize(ref oValue, System.Runtime.InteropServices.Marshal.SizeOf(InternalDeviceID), InternalDeviceID.GetType(), ref oConv);
                                InternalDeviceID = Convert.ToUInt16(oConv);
                            }
                            break;
                        case eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_FamilyID:
                            {
                                Byte[] oValue = (Byte[])oData;
                                object oConv = DeviceFirmwareFamilyID;
                                DeSerialize(ref oValue, System.Runtime.InteropServices.Marshal.SizeOf(DeviceFirmwareFamilyID), DeviceFirmwareFamilyID.GetType(), ref oConv);
                                DeviceFirmwareFamilyID = Convert.ToUInt16(oConv);
                            }
                            break;
                        case eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_ProductID:
                            {
                                Byte[] oValue = (Byte[])oData;
                                object oConv = DeviceFirmwareProductID;
                                DeSerialize(ref oValue, System.Runtime.InteropServices.Marshal.SizeOf(DeviceFirmwareProductID), DeviceFirmwareProductID.GetType(), ref oConv);
                                DeviceFirmwareProductID = Convert.ToUInt16(oConv);
                            }
                            break;
                        case eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_Version:
                            {
                                // The property ends up holding the received payload array itself,
                                // whatever length was sent.
                                DeviceFirmwareVersion = new Byte[4];
                                DeviceFirmwareVersion = (Byte[])oData;
                            }
                            break;
                        default:
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("uDHSP_DeviceSecureFirmwareUpdateInformation:MapFromAttributs failed: ", ex);
            }


            return bRet;
        }

        /// <summary>
        /// Gives the value and ZCL type for one attribute ID: the three IDs go out as 16-bit
        /// unsigned and the version as an octet string. Any other ID, including the transaction ID,
        /// returns false and leaves oData and AType unchanged.
        /// </summary>
        protected override Boolean MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            Boolean bRet = true;
            try
            {
                switch ((eDeviceSecureFirmwareUpdateInformationAttributes)ID)
                {
                    case eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_DeviceID:
                        oData = InternalDeviceID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_FamilyID:
                        oData = DeviceFirmwareFamilyID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_ProductID:
                        oData = DeviceFirmwareProductID;
                        AType = eAttributeTypes.ZCL_INT16U_ATTRIBUTE_TYPE;
                        break;
                    case eDeviceSecureFirmwareUpdateInformationAttributes.ESGIP_Device_Secure_FW_Info_Version:
                        oData = DeviceFirmwareVersion;
                        AType = eAttributeTypes.ZCL_OCTET_STRING_ATTRIBUTE_TYPE;
                        break;
                    default:
                        bRet = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                bRet = false;
                throw new Exception("uDHSP_DeviceSecureFirmwareUpdateInformation:MapToAttributs failed: ", ex);
            }

            return bRet;
        }
    }
}
