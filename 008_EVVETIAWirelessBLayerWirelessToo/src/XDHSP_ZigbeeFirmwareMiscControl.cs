using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// A class for the XDHSP multi-segment commands (Based on Z-Wave and possibly other
    /// wireless technologies). This specific class is for Host requests to set and clear
    /// firmware download area. This class also allows to take control on firmware update 
    /// flow. The capability of sending firmware update request for hub, gateway, lock
    /// and lcok bootloader
    /// </summary>
    [Serializable]
    public class XDHSP_ZigbeeFirmwareMiscControl : XDHSP
    {
        public enum eFirmwareTypes : int
        {
            /// <summary>
            /// Firmware update for gateway controller.
            /// </summary>
            ESGIP_FIRMWARE_TYPE_HUB,
            /// <summary>
            /// Firmware update for gateway communication controller.
            /// </summary>
            ESGIP_FIRMWARE_TYPE_AVR,
            /// <summary>
            /// Firmware update for gateway bootloader.
            /// </summary>
            ESGIP_FIRMWARE_TYPE_AVRBOOT,
            /// <summary>
            /// Firmware update for gateway RF controller.
            /// </summary>
            ESGIP_FIRMWARE_TYPE_EMBER,
            /// <summary>
            /// Firmware update for lock.
            /// </summary>
            ESGIP_FIRMWARE_TYPE_LOCK,
            /// <summary>
            /// Firmware update for lock bootloader.
            /// </summary>
            ESGIP_FIRMWARE_TYPE_LOCK_BOOT,

            ESGIP_FIRMWARE_TYPE_DL_COMPLETED = 254,
            ESGIP_FIRMWARE_TYPE_CLEAR = 255,
        };
        /// <summary>
        /// Firmware control Id list.
        /// </summary>
        public enum eZigbeeFirmwareMiscControlAttributes : int
        {           
            /// <summary>
            /// set/clear firmware download folder
            /// </summary>
            ESGIP_CONTROL_FIRMWARE_UPDATE = 0x5f0,
            /// <summary>
            /// Set new firmware version information if user is taking 
            /// control over all firmware update by stoping embedded 
            /// firmware update
            /// </summary>
            ESGIP_CONTROL_FIRMWARE_CONTROLLER_VER,
            ESGIP_CONTROL_FIRMWARE_AVR_VER,
            ESGIP_CONTROL_FIRMWARE_AVRBOOT_VER,
            ESGIP_CONTROL_FIRMWARE_EMBER_VER,
            ESGIP_CONTROL_FIRMWARE_LOCK_VER,
            ESGIP_CONTROL_FIRMWARE_LOCKBOOT_VER,
            /// <summary>
            /// request to update firmware user wants
            /// </summary>
            ESGIP_CONTROL_FIRMWARE_DATA,
            ESGIP_CONTROL_FIRMWARE_CRC32 = 0xf001
        };

        #region Class Overrides
        protected override System.Array ClassAttributeEnumType()
        {
            eZigbeeFirmwareMiscControlAttributes attributes = eZigbeeFirmwareMiscControlAttributes.ESGIP_CONTROL_FIRMWARE_UPDATE;
            return Enum.GetValues(attributes.GetType());
        }
        #endregion

        /// <summary>
        /// Call the base constructor.
        /// </summary>
        public XDHSP_ZigbeeFirmwareMiscControl() : base()
        {
            Init(eWirelessTechnology.EPlex);
        }

        /// <summary>
        /// Initialize - Protected method to allow for overriding via stacks or the dependency injection
        /// pattern. This method gets called from the constructor.
        /// </summary>
        protected override void Init(eWirelessTechnology eWTech)
        {
            base.Init(eWTech);
        }

        /// <summary>
        /// Possible method to eventually use for error checking.
        /// </summary>
        /// <returns></returns>
        protected override int GetMessageItemCT()
        {
            return 1;
        }

        #region DeSerialization
        /// <summary>
        /// MapFromAttributs - Primarily used by DeSerialize.
        /// 
        /// Map message attribute to actual object.
        /// </summary>
        /// <param name="ID">A message attribute identifier (ie. 0xf001 or 0xf002).</param>
        /// <param name="oData">A byte array of attribute values.</param>
        /// <param name="iIndex">GroupID index or PanID index.</param>
        /// <returns>True on success, else false.</returns>
        protected override bool MapFromAttributs(UInt16 ID, object oData, UInt16 iIndex)
        {
            bool bStatus = true;

            try
            {
                if ((0xf000) == ID)
                {
                    byte[] data = (byte[])oData;
                    object obj = TransactionID;
                    DeSerialize(
                        ref data,
                        Marshal.SizeOf<UInt32>(TransactionID),
                        obj.GetType(),
                        ref obj);
                    TransactionID = Convert.ToUInt32(obj);
                    bStatus = true;
                }
            }
            catch (Exception e)
            {
                bStatus = false;
                throw new Exception("XDHSP_ZigbeeFirmwareMiscControl:MapFromAttributs failed: ", e);
            }
            return bStatus;
        }
        #endregion DeSerialization

        #region Serialization
        protected override bool MapToAttributs(UInt16 ID, ref object oData, ref eAttributeTypes AType, UInt16 iIndex)
        {
            return false;
        }
        #endregion Serialization
    }
}
