/*
 * Firmware image type codes in two numbering schemes, plus a bit-flag set for choosing which
 * images to update.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// The first scheme numbers image types from 1 to 7 and adds special control values.
    /// </summary>
    public enum eFIRMWARE_UPDATE_TYPE:int
    {
        MHAL_FW_TYPE_LOCK_MAIN = 1,
        MHAL_FW_TYPE_RF_AVR = 2,
        MHAL_FW_TYPE_RF_EM260 = 3,
        MHAL_FW_TYPE_HUB_MAIN = 4,
        MHAL_FW_TYPE_PACKAGE = 5,
        MHAL_FW_TYPE_AVR_BOOT = 6,
        MHAL_FW_TYPE_LOCK_BOOT = 7,
        /// <summary>
        /// These control values are set out of numeric order: 0xee, then 0x55, then 0xff.
        /// </summary>
        MHAL_FW_TYPE_DOWNLOAD_COMPLETED = 0xee,
        MHAL_FW_TYPE_CLEAR_HUB_BUFFER = 0x55,
        MHAL_FW_TYPE_LAST = 0xff,
    }

    /// <summary>
    /// The second scheme starts at 0, so MHAL_FW_TYPE_LOCK_FIRMWARE is 4 and
    /// MHAL_FW_TYPE_LOCK_CONFIG_DATA is 6. The same names map to different numbers in the first
    /// scheme.
    /// </summary>
    public enum eFWARE_UPDATE_TYPE:int
    {
        MHAL_FW_TYPE_GATEWAY_ROUTER = 0,
        MHAL_FW_TYPE_RF_AVR,
        MHAL_FW_TYPE_RF_AVR_BOOT,
        MHAL_FW_TYPE_RF_EMBER,
        MHAL_FW_TYPE_LOCK_FIRMWARE,
        MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT,
        MHAL_FW_TYPE_LOCK_CONFIG_DATA,
        /* new approach, empty space between the values 7 till 99 for future fw type additions */
        MHAL_FW_TYPE_GATEWAY_ROUTER_BOOT = 100,
        /* on 5700 lock same as on 460i lock */
        MHAL_FW_TYPE_LOCK460i_FIRMWARE                  = MHAL_FW_TYPE_LOCK_FIRMWARE,
        /// <summary>
        /// These aliases reuse the generic lock values, 4 and 5.
        /// </summary>
        MHAL_FW_TYPE_LOCK460i_FIRMWARE_BOOT             = MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT,
        /* on 660i lock base use always the next index in the value range*/
        MHAL_FW_TYPE_LOCK660i_FIRMWARE                  = MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT + 2,
        MHAL_FW_TYPE_LOCK660i_FIRMWARE_BOOT             = MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT + 3,

        MHAL_FW_TYPE_7100_LOCK_FIRMWARE                 = MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT + 3,
        /// <summary>
        /// These evaluate to 9 and 10.
        /// </summary>
        MHAL_FW_TYPE_7100_LOCK_FIRMWARE_BOOT            = MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT + 4,
        MHAL_FW_TYPE_GENERIC_ENC_FIRMWARE               = MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT + 5,

        /// <summary>
        /// These evaluate to 11 and 12.
        /// </summary>
        MHAL_FW_TYPE_7900_LOCK_FIRMWARE                 = MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT + 6,
        MHAL_FW_TYPE_7900_LOCK_FIRMWARE_BOOT            = MHAL_FW_TYPE_LOCK_FIRMWARE_BOOT + 7,

        

        /// <summary>
        /// These control values sit at the top of the byte range, 0xfe and 0xff.
        /// </summary>
        MHAL_FW_TYPE_DOWNLOAD_COMPLETED = 0xfe,
        MHAL_FW_TYPE_CLEAR_HUB_BUFFER = 0xff,
    }

    /// <summary>
    /// Each member is a single bit, so selections combine with bitwise OR. For example, RF_AVR |
    /// RF_AVR_BOOT is 6. The enum has no Flags attribute, so ToString shows such combinations as
    /// plain numbers.
    /// </summary>
    public enum eFirwareUpdateFlag:int 
    {
        NONE                        = 0,
        ROUTER                      = 1, // RT
        RF_AVR                      = 2, // RFMCU HEX
        RF_AVR_BOOT                 = 4, // RFMCU sbundle
        RF_EMBER                    = 8, // RFMCU
        LOCK460i                    = 16,
        LOCK460i_BOOT               = 32,
        FW_TYPE_LOCK_CONFIG_DATA    = 64,
        LOCK660i                    = 128,
        LOCK660i_BOOT               = 256,
        not_use_0x0200              = 512,
        not_use_0x0400              = 1024,
        not_use_0x0800              = 2048,
        not_use_0x1000              = 4096,
        /// <summary>
        /// The two Option bits, 0x2000 and 0x4000, change behavior rather than naming an image.
        /// </summary>
        Option_UpdateHubServerName          =  8192,
        Option_RemoveFromListOnComplete     = 16384,
        ALL                         = 32768,
                                           
    };
}
