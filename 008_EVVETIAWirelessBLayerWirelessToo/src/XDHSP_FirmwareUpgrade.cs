/*
 * Builds and parses a firmware-upgrade message on top of XDHSP. The message is exchanged as
 * numbered attributes and also as JSON. ClassAttributeEnumType chooses the attribute ID list and
 * its send order from the current update type. MapToAttributs then serves one attribute's value
 * and wire type at a time, and MapFromAttributs decodes incoming attribute bytes back into the
 * fields. SetFirmwareUpgradeData loads the image and its CRC32, which the data and CRC attributes
 * later carry. An optional override type is swapped into m_FirmwareUpdate after the list is
 * chosen, so the list follows the real type while the sent update-type value is the override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Marked as a data contract, so the JSON methods below read and write only members carrying
    /// DataMember.
    /// </summary>
    [Serializable]
    [DataContractAttribute(Name = "XDHSP_FirmwareUpgrade")]
    public class XDHSP_FirmwareUpgrade : XDHSP
    {
        /// <summary>
        /// Full set of attribute IDs that MapFromAttributs and MapToAttributs switch on. An ID must
        /// appear here for either method to handle it.
        /// </summary>
        public enum eFirmwareUpgradeAttributes
        {
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0,
            ESGIP_FIRMWARE_UPGRADE_CONTROLLER_VERSION = 0x05f1,
            ESGIP_FIRMWARE_UPGRADE_AVR_VERSION = 0x05f2,
            ESGIP_FIRMWARE_UPGRADE_AVR_BOOT_VERSION = 0x05f3,
            ESGIP_FIRMWARE_UPGRADE_EMBER_VERSION = 0x05f4,
            ESGIP_FIRMWARE_UPGRADE_LOCK_FW_VERSION = 0x05f5,
            ESGIP_FIRMWARE_UPGRADE_LOCK_BOOT_VERSION = 0x05f6,
            ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32 = 0xf001,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA = 0x05f7
        }
        /// <summary>
        /// Each per-type enum holds the update type, transaction ID, CRC, data and one version ID.
        /// ClassAttributeEnumType sizes its result from one of them and fills slots 0 to 4, so each
        /// must keep exactly five members. Fewer members would make SetValue go out of range, and
        /// more would leave extra slots unordered.
        /// </summary>
        public enum eFirmwareUpgradeController
        {
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0,
            ESGIP_FIRMWARE_UPGRADE_CONTROLLER_VERSION = 0x05f1,
            ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32 = 0xf001,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA = 0x05f7
        }
        public enum eFirmwareUpgradeAVR
        {
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0,
            ESGIP_FIRMWARE_UPGRADE_AVR_VERSION = 0x05f2,
            ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32 = 0xf001,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA = 0x05f7
        }
        public enum eFirmwareUpgradeAVRBoot
        {
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0,
            ESGIP_FIRMWARE_UPGRADE_AVR_BOOT_VERSION = 0x05f3,
            ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32 = 0xf001,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA = 0x05f7
        }

        public enum eFirmwareUpgradeEmber
        {
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0,
            ESGIP_FIRMWARE_UPGRADE_EMBER_VERSION = 0x05f4,
            ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32 = 0xf001,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA = 0x05f7
        }
        /// <summary>
        /// Selected for three different lock firmware update types in ClassAttributeEnumType, so
        /// all three send LockFWVersion.
        /// </summary>
        public enum eFirmwareUpgradeLock
        {
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0,
            ESGIP_FIRMWARE_UPGRADE_LOCK_FW_VERSION = 0x05f5,
            ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32 = 0xf001,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA = 0x05f7
        }

        /// <summary>
        /// Shared by three lock boot update types, all of which send LockBootVersion.
        /// </summary>
        public enum eFirmwareUpgradeLockBoot
        {
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0,
            ESGIP_FIRMWARE_UPGRADE_LOCK_BOOT_VERSION = 0x05f6,
            ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32 = 0xf001,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA = 0x05f7
        }

        // Clear hub buffer
        public enum eClearHubBufferAttributes
        {
            /// <summary>
            /// Only two members, matching the two slots ClassAttributeEnumType fills, so no
            /// version, CRC or image travels with this command.
            /// </summary>
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0
        }

        /// <summary>
        ///  Sent to confirm that all blobs have been recieved.
        /// </summary>
        public enum eDownloadCompetedAttributes
        {
            /// <summary>
            /// Like the clear-buffer set, this carries just the update type and transaction ID.
            /// </summary>
            ESGIP_FIRMWARE_UPGRADE_TRANS_ID = 0xf000,
            ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE = 0x05f0
        }

        #region DataMembers
        /// <summary>
        /// Reachable only through DoorID. It is neither a data member nor mapped to any attribute,
        /// so neither JSON nor the attribute exchange carries it.
        /// </summary>
        private UInt16 m_DoorID;
        /// <summary>
        /// Raw update-type byte. ClassAttributeEnumType casts it to eFWARE_UPDATE_TYPE to pick the
        /// attribute set. Once an override is active, it holds the override value between calls.
        /// </summary>
        private Byte m_FirmwareUpdate;
        /// <summary>
        /// Each version field matches one version attribute and is exchanged as a four-byte
        /// unsigned value.
        /// </summary>
        private UInt32 m_ControllerVersion;
        private UInt32 m_AVRVersion;
        private UInt32 m_AVRBootVersion;
        private UInt32 m_EmberVersion;
        private UInt32 m_LockFWVersion;
        private UInt32 m_LockBootVersion;
        /// <summary>
        /// Set the first time ClassAttributeEnumType applies an override and never cleared in this
        /// class. From then on, every call starts by restoring m_FWUpdateType_OriginalValue.
        /// </summary>
        private bool m_OverrideFWUpdateTypeFlag = false;
        /// <summary>
        /// The real update type, saved just before the override byte replaces it.
        /// </summary>
        private Byte m_FWUpdateType_OriginalValue;
        /// <summary>
        /// Zero means no override. A positive value is cast to Byte when applied, so only its low
        /// byte survives: 0x105 becomes 0x05.
        /// </summary>
        private UInt32 m_OverrideFWUpdateType = 0;

        public bool bClearBufferCommand = false;
        /// <summary>
        /// CRC32 of the image, set by SetFirmwareUpgradeData or by an incoming CRC attribute. It
        /// has no DataMember, so JSON does not carry it.
        /// </summary>
        public UInt32 m_BlobCRC32;
        /// <summary>
        /// Image bytes sent as the firmware data attribute. SetFirmwareUpgradeData and
        /// MapFromAttributs store a fresh copy, while the FirmwareUpgradeData property keeps the
        /// caller's array itself.
        /// </summary>
        private Byte[] m_LockFirmwareUpgradeData;
        #endregion

        /// <summary>
        /// Returns the attribute IDs for the current update type in send order. Enum.GetValues
        /// returns the chosen enum's members sorted by unsigned value, and the SetValue calls then
        /// overwrite every slot with the wanted order. For five-member sets that order is update
        /// type, CRC, transaction ID, version, then data. An unlisted type throws
        /// NotImplementedException before any override is applied.
        /// </summary>
        protected override Array ClassAttributeEnumType()
        {
            Array iItemValues = null;

            // Restore the original firmware update type if it was overridden
            if (m_OverrideFWUpdateTypeFlag)
                m_FirmwareUpdate = m_FWUpdateType_OriginalValue;

            switch ((eFWARE_UPDATE_TYPE)m_FirmwareUpdate)
            {
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_DOWNLOAD_COMPLETED:
                    eDownloadCompetedAttributes eDownloadCompletedEnum = eDownloadCompetedAttributes.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE;
                    // With only two members the sorted order from Enum.GetValues, 0x05f0 then
                    // 0xf000, already matches the order written below.
                    iItemValues = Enum.GetValues(eDownloadCompletedEnum.GetType());
                    iItemValues.SetValue(eDownloadCompetedAttributes.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE, 0);
                    iItemValues.SetValue(eDownloadCompetedAttributes.ESGIP_FIRMWARE_UPGRADE_TRANS_ID, 1);
                    break;
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_RF_EMBER:
                    eFirmwareUpgradeEmber eFirmwareUpgradeEmberEnum = eFirmwareUpgradeEmber.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE;
                    // Example: Enum.GetValues returns 0x05f0, 0x05f4, 0x05f7, 0xf000, 0xf001. The
                    // next five calls rearrange this into 0x05f0, 0xf001, 0xf000, 0x05f4, 0x05f7.
                    iItemValues = Enum.GetValues(eFirmwareUpgradeEmberEnum.GetType());
                    iItemValues.SetValue(eFirmwareUpgradeEmber.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE, 0);
                    iItemValues.SetValue(eFirmwareUpgradeEmber.ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32, 1);
                    iItemValues.SetValue(eFirmwareUpgradeEmber.ESGIP_FIRMWARE_UPGRADE_TRANS_ID, 2);
                    iItemValues.SetValue(eFirmwareUpgradeEmber.ESGIP_FIRMWARE_UPGRADE_EMBER_VERSION, 3);
                    iItemValues.SetValue(eFirmwareUpgradeEmber.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA, 4);
                    break;
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_GATEWAY_ROUTER:
                    eFirmwareUpgradeController eFirmwareUpgradeControllerEnum = eFirmwareUpgradeController.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE;
                    iItemValues = Enum.GetValues(eFirmwareUpgradeControllerEnum.GetType());
                    iItemValues.SetValue(eFirmwareUpgradeController.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE, 0);
                    iItemValues.SetValue(eFirmwareUpgradeController.ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32, 1);
                    iItemValues.SetValue(eFirmwareUpgradeController.ESGIP_FIRMWARE_UPGRADE_TRANS_ID, 2);
                    iItemValues.SetValue(eFirmwareUpgradeController.ESGIP_FIRMWARE_UPGRADE_CONTROLLER_VERSION, 3);
                    iItemValues.SetValue(eFirmwareUpgradeController.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA , 4);
                    break;
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_RF_AVR:
                    eFirmwareUpgradeAVR eFirmwareUpgradeAVREnum = eFirmwareUpgradeAVR.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE;
                    iItemValues = Enum.GetValues(eFirmwareUpgradeAVREnum.GetType());
                    iItemValues.SetValue(eFirmwareUpgradeAVR.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE, 0);
                    iItemValues.SetValue(eFirmwareUpgradeAVR.ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32, 1);
                    iItemValues.SetValue(eFirmwareUpgradeAVR.ESGIP_FIRMWARE_UPGRADE_TRANS_ID, 2);
                    iItemValues.SetValue(eFirmwareUpgradeAVR.ESGIP_FIRMWARE_UPGRADE_AVR_VERSION, 3);
                    iItemValues.SetValue(eFirmwareUpgradeAVR.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA, 4);
                    break;
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_RF_AVR_BOOT:
                    eFirmwareUpgradeAVRBoot eFirmwareUpgradeAVRBootEnum = eFirmwareUpgradeAVRBoot.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE;
                    iItemValues = Enum.GetValues(eFirmwareUpgradeAVRBootEnum.GetType());
                    iItemValues.SetValue(eFirmwareUpgradeAVRBoot.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE, 0);
                    iItemValues.SetValue(eFirmwareUpgradeAVRBoot.ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32, 1);
                    iItemValues.SetValue(eFirmwareUpgradeAVRBoot.ESGIP_FIRMWARE_UPGRADE_TRANS_ID, 2);
                    iItemValues.SetValue(eFirmwareUpgradeAVRBoot.ESGIP_FIRMWARE_UPGRADE_AVR_BOOT_VERSION, 3);
                    iItemValues.SetValue(eFirmwareUpgradeAVRBoot.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA, 4);
                    break;
                // These three cases fall through to the same lock layout.
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_LOCK_FIRMWARE:
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_LOCK660i_FIRMWARE_BOOT:
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_7900_LOCK_FIRMWARE:
                    eFirmwareUpgradeLock eFirmwareUpgradeLockEnum = eFirmwareUpgradeLock.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE;
                    iItemValues = Enum.GetValues(eFirmwareUpgradeLockEnum.GetType());
                    iItemValues.SetValue(eFirmwareUpgradeLock.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE, 0);
                    iItemValues.SetValue(eFirmwareUpgradeLock.ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32, 1);
                    iItemValues.SetValue(eFirmwareUpgradeLock.ESGIP_FIRMWARE_UPGRADE_TRANS_ID, 2);
                    iItemValues.SetValue(eFirmwareUpgradeLock.ESGIP_FIRMWARE_UPGRADE_LOCK_FW_VERSION, 3);
                    iItemValues.SetValue(eFirmwareUpgradeLock.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA, 4);
                    break;
                // These three cases fall through to the same lock boot layout.
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT:
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_7100_LOCK_FIRMWARE_BOOT:
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_7900_LOCK_FIRMWARE_BOOT:
                    eFirmwareUpgradeLockBoot eFirmwareUpgradeLockBootEnum = eFirmwareUpgradeLockBoot.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE;
                    iItemValues = Enum.GetValues(eFirmwareUpgradeLockBootEnum.GetType());
                    iItemValues.SetValue(eFirmwareUpgradeLockBoot.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE, 0);
                    iItemValues.SetValue(eFirmwareUpgradeLockBoot.ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32, 1);
                    iItemValues.SetValue(eFirmwareUpgradeLockBoot.ESGIP_FIRMWARE_UPGRADE_TRANS_ID, 2);
                    iItemValues.SetValue(eFirmwareUpgradeLockBoot.ESGIP_FIRMWARE_UPGRADE_LOCK_BOOT_VERSION, 3);
                    iItemValues.SetValue(eFirmwareUpgradeLockBoot.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA, 4);
                    break;
                // The list holds only the update type and transaction ID, so no version, CRC or
                // data ID appears for this type.
                case eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_CLEAR_HUB_BUFFER:
                    eClearHubBufferAttributes eClearHubBufferEnum = eClearHubBufferAttributes.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE;
                    iItemValues = Enum.GetValues(eClearHubBufferEnum.GetType());
                    iItemValues.SetValue(eClearHubBufferAttributes.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE, 0);
                    iItemValues.SetValue(eClearHubBufferAttributes.ESGIP_FIRMWARE_UPGRADE_TRANS_ID, 1);
                    break;
                // Any update type without a case ends here, before the override swap below.
                default:
                    throw new NotImplementedException("XDHSP_FirmwareUpgrade.ClassAttributeEnumType");
            }

            // The override is applied only after the list is built, so the list follows the real
            // type. MapToAttributs then sends the override as the update-type value. Example: with
            // an override of 0x0A, the switch uses the stored type and m_FirmwareUpdate then reads
            // 0x0A until the next call restores it.
            if (m_OverrideFWUpdateType > 0)
            {
                m_OverrideFWUpdateTypeFlag = true;
                // The original saved here is the one restored at the top of this call, so repeated
                // calls never save an override in place of the real type. While the flag is set, a
                // value written through FirmwareUpdate between calls is replaced by this saved
                // copy at the next call.
                m_FWUpdateType_OriginalValue = m_FirmwareUpdate;
                m_FirmwareUpdate = (Byte)m_OverrideFWUpdateType;
            }
            return iItemValues;
        }

        #region Properties
        public UInt16 DoorID
        {
            get { return m_DoorID; }
            set { m_DoorID = value; }
        }

        /// <summary>
        /// The getter returns and the setter keeps the same array instance, with no copy. Setting
        /// it here does not recompute m_BlobCRC32.
        /// </summary>
        [DataMember(Name = "FirmwareUpgradeData")]
        public Byte[] FirmwareUpgradeData
        {
            get { return m_LockFirmwareUpgradeData; }
            set { m_LockFirmwareUpgradeData = value; }
        }

        /// <summary>
        /// Read after an override has been applied, this returns the override byte, and JSON
        /// serialization writes that same value.
        /// </summary>
        [DataMember(Name = "FirmwareUpdate")]
        public Byte FirmwareUpdate
        {
            get { return m_FirmwareUpdate; }
            set { m_FirmwareUpdate = value; }
        }

        /// <summary>
        /// The version properties are data members, so they survive a JSON round trip as well as
        /// travelling as attributes.
        /// </summary>
        [DataMember(Name = "ControllerVersion")]
        public UInt32 ControllerVersion
        {
            get { return m_ControllerVersion; }
            set { m_ControllerVersion = value; }
        }
        [DataMember(Name = "AVRVersion")]
        public UInt32 AVRVersion
        {
            get { return m_AVRVersion; }
            set { m_AVRVersion = value; }
        }
        [DataMember(Name = "AVRBootVersion")]
        public UInt32 AVRBootVersion
        {
            get { return m_AVRBootVersion; }
            set { m_AVRBootVersion = value; }
        }
        [DataMember(Name = "EmberVersion")]
        public UInt32 EmberVersion
        {
            get { return m_EmberVersion; }
            set { m_EmberVersion = value; }
        }
        [DataMember(Name = "LockFWVersion")]
        public UInt32 LockFWVersion
        {
            get { return m_LockFWVersion; }
            set { m_LockFWVersion = value; }
        }
        [DataMember(Name = "LockBootVersion")]
        public UInt32 LockBootVersion
        {
            get { return m_LockBootVersion; }
            set { m_LockBootVersion = value; }
        }
        /// <summary>
        /// Write-only, and takes effect at the next ClassAttributeEnumType call. Setting it back to
        /// 0 stops further swaps, but the still-set flag keeps restoring the saved original on each
        /// call.
        /// </summary>
        public UInt32 OverrideFWUpdateType { set { m_OverrideFWUpdateType = value; } }
        #endregion

        /// <summary>
        /// Selects EPlex through Init and seeds the image with one zero byte, so the data attribute
        /// has a value before any image is loaded. m_BlobCRC32 stays 0 and is not computed for that
        /// byte.
        /// </summary>
        public XDHSP_FirmwareUpgrade(eLegacyMessageClass eMessageID)
            : base(eMessageID)
        {
            Init(eWirelessTechnology.EPlex);
            m_LockFirmwareUpgradeData = new Byte[1];
            m_LockFirmwareUpgradeData[0] = 0;
        }

        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Copies the image, computes its CRC32 starting from 0, and returns the byte count. Null
        /// leaves the previous image and CRC in place and returns 0. An empty array also returns 0,
        /// but it replaces the image with an empty one and recomputes the CRC, so the return value
        /// alone cannot tell the two cases apart.
        /// </summary>
        public UInt32 SetFirmwareUpgradeData(Byte[] LockFirmwareUpgradeData)
        {
            if (LockFirmwareUpgradeData != null)
            {
                m_LockFirmwareUpgradeData = new Byte[LockFirmwareUpgradeData.Length];
                Array.Copy(LockFirmwareUpgradeData, 0, m_LockFirmwareUpgradeData, 0, (int)LockFirmwareUpgradeData.Length);
                // The CRC is computed over the caller's array, passed by ref, not over the
                // internal copy. The two hold equal bytes at this point.
                m_BlobCRC32 = XDHSP.CRCFirmware32.computeCRC32(0, ref LockFirmwareUpgradeData);
                return (uint)LockFirmwareUpgradeData.Length;
            }
            else
                return 0;
        }

        /// <summary>
        /// Decodes one incoming attribute into its field. Fixed-size values go through
        /// XDHSP.DeSerialize using the Marshal size of the target's type: one byte for the update
        /// type, four for versions and CRC. Unknown IDs are ignored and still return true. A failed
        /// cast or decode is rethrown inside a new Exception, so the method either returns true or
        /// throws.
        /// </summary>
        protected override bool MapFromAttributs(UInt16 ID, Object oData, UInt16 iIndex)
        {
            Boolean bRetCode = true;

            try
            {
                // The transaction ID is matched by its raw value before the enum switch.
                // TransactionID's current value supplies the type and size to decode, and is then
                // replaced by the result.
                if (ID == 0xf000) // transaction ID
                {
                    byte[] byData = (byte[])oData;
                    object iDestObj = TransactionID;
                    XDHSP.DeSerialize(ref byData, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref iDestObj);
                    TransactionID = Convert.ToUInt32(iDestObj);
                    bRetCode = true;
                }
                else
                {
                    switch ((eFirmwareUpgradeAttributes)ID)
                    {
                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_TRANS_ID: // transaction ID
                            {
                            byte[] byData = (byte[])oData;
                            object iDestObj = TransactionID;
                            XDHSP.DeSerialize(ref byData, Marshal.SizeOf(TransactionID), TransactionID.GetType(), ref iDestObj);
                            TransactionID = Convert.ToUInt32(iDestObj);
                            }

                            bRetCode = true;
                            break;

                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA: // Upgrade Data
                            // this attribute does nor require deserialization
                            Byte[] byFirmwareBolb = (Byte[])oData;

                            m_LockFirmwareUpgradeData = new Byte[byFirmwareBolb.Length];
                            byFirmwareBolb.CopyTo(m_LockFirmwareUpgradeData, 0);
                            bRetCode = true;
                            break;
                        // Storing a new type changes which attribute set ClassAttributeEnumType
                        // returns next. The exception is when an override flag is already set,
                        // because the next call then restores the saved original over it.
                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE: // Firmware Update
                            {
                            byte[] byData = (byte[])oData;
                            Byte iDestObj = 0;
                            object firmwareBundleCommandType = iDestObj;
                            XDHSP.DeSerialize(ref byData, Marshal.SizeOf(iDestObj), iDestObj.GetType(), ref firmwareBundleCommandType);
                            m_FirmwareUpdate = Convert.ToByte(firmwareBundleCommandType);
                            }
                            break;

                        // Each version case decodes four unsigned bytes into its own field. The
                        // numbered locals exist because all switch sections share one scope, so
                        // names declared outside braces must differ.
                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_CONTROLLER_VERSION: // Controller version
                            byte[] byData1 = (byte[])oData;
                            UInt32 iDestObj1 = 0;
                            object oDestObj1 = iDestObj1;
                            XDHSP.DeSerialize(ref byData1, Marshal.SizeOf(iDestObj1), iDestObj1.GetType(), ref oDestObj1);
                            m_ControllerVersion = Convert.ToUInt32(oDestObj1);
                            break;

                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_AVR_VERSION: // AVR version
                            byte[] byData2 = (byte[])oData;
                            UInt32 iDestObj2 = 0;
                            object oDestObj2 = iDestObj2;
                            XDHSP.DeSerialize(ref byData2, Marshal.SizeOf(iDestObj2), iDestObj2.GetType(), ref oDestObj2);
                            m_AVRVersion = Convert.ToUInt32(oDestObj2);
                            break;

                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_AVR_BOOT_VERSION: // AVR Boot version
                            byte[] byData3 = (byte[])oData;
                            UInt32 iDestObj3 = 0;
                            object oDestObj3 = iDestObj3;
                            XDHSP.DeSerialize(ref byData3, Marshal.SizeOf(iDestObj3), iDestObj3.GetType(), ref oDestObj3);
                            m_AVRBootVersion = Convert.ToUInt32(oDestObj3);
                            break;

                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_EMBER_VERSION: // Ember version
                            byte[] byData4 = (byte[])oData;
                            UInt32 iDestObj4 = 0;
                            object oDestObj4 = iDestObj4;
                            XDHSP.DeSerialize(ref byData4, Marshal.SizeOf(iDestObj4), iDestObj4.GetType(), ref oDestObj4);
                            m_EmberVersion = Convert.ToUInt32(oDestObj4);
                            break;

                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_LOCK_FW_VERSION: // Lock FW version
                            byte[] byData5 = (byte[])oData;
                            UInt32 iDestObj5 = 0;
                            object oDestObj5 = iDestObj5;
                            XDHSP.DeSerialize(ref byData5, Marshal.SizeOf(iDestObj5), iDestObj5.GetType(), ref oDestObj5);
                            m_LockFWVersion = Convert.ToUInt32(oDestObj5);
                            break;

                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_LOCK_BOOT_VERSION: // Lock Boot version
                            byte[] byData6 = (byte[])oData;
                            UInt32 iDestObj6 = 0;
                            object oDestObj6 = iDestObj6;
                            XDHSP.DeSerialize(ref byData6, Marshal.SizeOf(iDestObj6), iDestObj6.GetType(), ref oDestObj6);
                            m_LockBootVersion = Convert.ToUInt32(oDestObj6);
                            break;
                        // Replaces any CRC that SetFirmwareUpgradeData computed with the received
                        // value.
                        case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32: // CRC32
                            byte[] byData8 = (byte[])oData;
                            object iDestObj8 = m_BlobCRC32;
                            XDHSP.DeSerialize(ref byData8, Marshal.SizeOf(m_BlobCRC32), m_BlobCRC32.GetType(), ref iDestObj8);
                            m_BlobCRC32 = Convert.ToUInt32(iDestObj8);
                            bRetCode = true;
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception exception)
            {
                bRetCode = false;
                // The original exception is kept as the inner exception, and the message names
                // only this method.
                throw new Exception("XDHSP_FirmwareUpgrade:MapFromAttributs failed: ", exception);
            }

            // Return the return code.
            return bRetCode;
        }

        /// <summary>
        /// Supplies the value and wire type for one attribute ID. The transaction ID, versions and
        /// CRC go as four-byte unsigned, the update type as one byte, and the image as the custom
        /// blob type. Unknown IDs leave oData and AType unchanged and return false.
        /// </summary>
        protected override bool MapToAttributs(UInt16 ID, ref Object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            Boolean bRetCode = false;
            try
            {
                switch ((eFirmwareUpgradeAttributes)ID)
                {
                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_TRANS_ID: // transaction ID
                        oData = TransactionID;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;

                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_DATA: // Upgrade Data
                        // Sends the stored array itself, not a copy.
                        oData = m_LockFirmwareUpgradeData;
                        AType = eAttributeTypes.EPLEX_CUSTOM_BLOB_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;
                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_FIRMWARE_UPDATE: // Firmware Update
                        // Stored values 11 and 12 are both sent as
                        // MHAL_FW_TYPE_GENERIC_ENC_FIRMWARE. Every other value, including an
                        // override swapped in by ClassAttributeEnumType, is sent as stored.
                        if ((m_FirmwareUpdate == 11) || (m_FirmwareUpdate == 12))
                        {
                            oData = Convert.ToByte(eFWARE_UPDATE_TYPE.MHAL_FW_TYPE_GENERIC_ENC_FIRMWARE);
                        }
                        else
                        {
                            oData = m_FirmwareUpdate;
                        }
                        AType = eAttributeTypes.ZCL_INT8U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;

                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_CONTROLLER_VERSION: // Controller version
                        oData = m_ControllerVersion;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;

                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_AVR_VERSION: // AVR version
                        oData = m_AVRVersion;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;

                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_AVR_BOOT_VERSION: // AVR Boot version
                        oData = m_AVRBootVersion;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;

                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_EMBER_VERSION: // Ember version
                        oData = m_EmberVersion;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;

                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_LOCK_FW_VERSION: // Lock FW version
                        oData = m_LockFWVersion;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;

                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_LOCK_BOOT_VERSION: // Lock Boot version
                        oData = m_LockBootVersion;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;
                    case eFirmwareUpgradeAttributes.ESGIP_FIRMWARE_UPGRADE_BLOB_CRC32: // CRC32
                        oData = m_BlobCRC32;
                        AType = eAttributeTypes.ZCL_INT32U_ATTRIBUTE_TYPE;
                        bRetCode = true;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception exception)
            {
                bRetCode = false;
                throw new Exception("XDHSP_FirmwareUpgrade:MapToAttributs failed: ", exception);
            }

            // Return the return code.
            return bRetCode;
        }

        /// <summary>
        /// The count is fixed at 1, whatever the update type or image size.
        /// </summary>
        protected override int GetMessageItemCT()
        {
            return 1;
        }

        #region Serialization/Deserialization
        /// <summary>
        /// Writes this object with DataContractJsonSerializer into memory and decodes the bytes as
        /// UTF-8. The serializer is built for the runtime type, so a derived instance is written as
        /// itself. Of the members declared here, only DataMember properties are written, so DoorID,
        /// the CRC, the override state and bClearBufferCommand are left out.
        /// </summary>
        public string JsonSerialization()
        {
            string sJsonString = string.Empty;
            try
            {
                using (System.IO.MemoryStream stream1 = new System.IO.MemoryStream())
                {
                    System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(this.GetType());
                    ser.WriteObject(stream1, this);
                    sJsonString = Encoding.UTF8.GetString(stream1.ToArray());
                }
            }
            catch (Exception exception)
            {
                throw new Exception("XDHSP_FirmwareUpgrade:JsonSerialization failed: ", exception);
            }
            return sJsonString;
        }

        /// <summary>
        /// Encodes the string as UTF-8 and reads an XDHSP_FirmwareUpgrade back from it. The data
        /// contract serializer does not run constructors, so the Init call and the one-byte default
        /// image are skipped. The image is whatever the JSON holds, or null if the JSON omits it. A
        /// null string or malformed JSON surfaces wrapped in a new Exception.
        /// </summary>
        public static XDHSP_FirmwareUpgrade JsonDeserialization(string jsonString)
        {
            XDHSP_FirmwareUpgrade retClassObj = null;

            try
            {
                // Sizing the buffer with GetByteCount makes room for characters that need more
                // than one byte.
                byte[] jsonBytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, jsonBytes, 0);

                using (System.IO.MemoryStream stream1 = new System.IO.MemoryStream(jsonBytes))
                {
                    retClassObj = (XDHSP_FirmwareUpgrade)new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(XDHSP_FirmwareUpgrade)).ReadObject(stream1);
                }
            }
            catch (Exception exception)
            {
                throw new Exception("XDHSP_FirmwareUpgrade:JsonDeserialization failed: ", exception);
            }
            return retClassObj;
        }
        #endregion
    }
}
