/*
 * Message class codes for multi-segment messages. Declaration order doesn't follow numeric order.
 */
using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    [Serializable]
    public enum eMultiSegmentMessageClass
    {
        Gateway_Configuration = 0x01,
        Gateway_Control,
        ZigBee_Network_Control,
        Firmware_Update,
        /// <summary>
        /// This block runs from 0x10 to 0x18, ending at Gateway_Event_Log.
        /// </summary>
        Gateway_Identification = 0x10,
        Gateway_Status,
        Gateway_Request,
        ZigBee_Network_Topology,
        Gateway_Firmware_Store_Status,
        Device_Status,
        Channel_Scan_Report,
        OTA_File_Transfer_Status,
        Gateway_Event_Log,
        Transaction_Status = 0x80,
        Lock_Configuration = 0xff,
        /// <summary>
        /// OTA_Message (0x20) is declared after 0xff but is smaller in value.
        /// </summary>
        OTA_Message = 0x20,
        RouterZigBeeAPS = 0x21,
        /// <summary>
        /// Lock and secure firmware classes use the 0xF0xx range.
        /// </summary>
        Device_Secure_Firmware_Update_Information = 0xF001,
        Lock_Request = 0xf020,
        Lock_Identification = 0xf024,
        Lock_Status = 0xf025,
        Lock_Control = 0xf026,        
        /// <summary>
        /// These three values match the acknowledgement values in eEncoderMessageClass.
        /// </summary>
        Message_Received = 0xFEF0,
        Message_Error = 0xFEF1,
        Message_Unsupported =0xFEF2,
        UNDEFINDED = 0xffff,
    }
}
