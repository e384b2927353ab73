using System;
using System.Runtime.InteropServices;


namespace Renrara.Wireless.Zigbee
{
    [StructLayout(LayoutKind.Sequential)]
    public struct APS_HEADER
    {
        private UInt16 profileId;
        private UInt16 clusterId;
        private Byte sourceEndpoint;
        private Byte destinationEndpoint;
        private EmberApsOption options;
        private UInt16 groupId;
        private Byte sequence;
    };

    [Flags]
    public enum EmberApsOption : ushort
    {
        NONE = 0x0000,
        DSA_SIGN = 0x0010,
        ENCRYPTION = 0x0020,
        RETRY = 0x0040,
        ROUTE_DISCOVERY = 0x0100,
        FORCE_ROUTE_DISCOVERY = 0x0200,
        SOURCE_EUI64 = 0x0400,
        DESTINATION_EUI64 = 0x0800,
        ENABLE_ADDRESS_DISCOVERY = 0x1000,
        POLL_RESPONSE = 0x2000,
        ZDO_RESPONSE_REQUIRED = 0x4000,
        FRAGMENT = 0x8000
    }

    public enum ZCLCommandID: byte
    {
        READ_ATTRIBUTES = 0x00,
        READ_ATTRIBUTES_RESPONSE = 0x01,
        WRITE_ATTRIBUTES = 0x02,
        WRITE_ATTRIBUTES_UNDIVIDED = 0x03,
        WRITE_ATTRIBUTES_RESPONSE = 0x04,
        WRITE_ATTRIBUTES_NO_RESPONSE = 0x05,
        CONFIGURE_REPORTING = 0x06,
        CONFIGURE_REPORTING_RESPONSE = 0x07,
        READ_REPORTING_CONFIGURATION = 0x08,
        READ_REPORTING_CONFIGURATION_RESPONSE = 0x09,
        REPORT_ATTRIBUTES = 0x0A,
        DEFAULT_RESPONSE = 0x0B,
        DISCOVER_ATTRIBUTES = 0x0C,
        DISCOVER_ATTRIBUTES_RESPONSE = 0x0D
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct ZCL_HEADER
    {
        private Byte frameControl;
        private Byte seqNum;
        [MarshalAs(UnmanagedType.U1)]
        private ZCLCommandID cmdID;
    };

    public enum ZCLAttributeType : byte
    {
        NO_DATA = 0x00,
        DATA8 = 0x08,
        DATA16 = 0x09,
        DATA24 = 0x0A,
        DATA32 = 0x0B,
        BOOLEAN = 0x10,
        BITMAP8 = 0x18,
        BITMAP16 = 0x19,
        BITMAP24 = 0x1A,
        BITMAP32 = 0x1B,
        INT8U = 0x20,
        INT16U = 0x21,
        INT24U = 0x22,
        INT32U = 0x23,
        INT8S = 0x28,
        INT16S = 0x29,
        INT24S = 0x2A,
        INT32S = 0x2B,
        ENUM8 = 0x30,
        ENUM16 = 0x31,
        FLOAT_SEMI = 0x38,      // Float semi precision (16 bit)
        FLOAT_SINGLE = 0x39,    // float single precision (32 bit)
        FLOAT_DOUBLE = 0x3A,    // Float double precision (64bit)
        OCTET_STRING = 0x41,
        CHAR_STRING = 0x42,
        TIME_OF_DAY = 0xE0,
        DATE = 0xE1,
        CLUSTER_ID = 0xE8,
        ATTRIBUTE_ID = 0xE9,
        BACNET_OID = 0xEA,
        IEEE_ADDRESS = 0xF0,
        SYMELOR_CUSTOM_BLOB = 0xFE,
        UNKNOWN = 0xFF
    };

    public enum GeneralClusterSubCluster : UInt16
    {
        TIMESYNC = 194,     // Eplex Specific Time Request
        IDENTIFY = 195,     // Attribute not used see LockIDClusterAttributes
        STATUS = 197,     // Subcluster
        TRANS_ID = 198,     // Attribute not used see LockIDClusterAttributes
        SYMELOR_ID = 200      // Attribute not used see LockIDClusterAttributes
    };

    public enum LockIDClusterAttributes : UInt16
    {
        ID = 0,       // Attr Type = UINT32  Size = 4
        PRODSTR = 1,       // Attr Type = STRING  Size = 35 
        VER = 2,       // Attr Type = UINT32  Size = 4
        AVR = 3,       // Attr Type = UINT32  Size = 4
        AVRBOOT = 4,       // Attr Type = UINT32  Size = 4
        EMBER = 5,       // Attr Type = UINT32  Size = 4
        LOCKBOOT = 6,       // Attr Type = UINT32  Size = 4
        CFG_TIME = 7,       // Attr Type = UINT32  Size = 4
        ZB_MAC = 8,       // Attr Type = STRING  Size = 20
        ZAC = 9,       // Attr Type = UINT32  Size = 4
        TRANS_ID = 10,      // Attr Type = UINT16  Size = 2 
        LCK_MAIN_ID = 11,      // Attr Type = UINT16  Size = 2 
        LCK_BOOT_ID = 12       // Attr Type = UINT16  Size = 2 
    };

    public enum LockStatusClusterAttributes : UInt16
    {
        LOCK_ID = 0,       // Attr Type = UINT8    Size = 1 to 8
        ERROR = 1,       // Attr Type = UINT32   Size = 4
        EVENT = 2,       // Attr Type = UINT32   Size = 4
        TRANS_ID = 3,       // Attr Type = UINT16   Size = 2
        BATTERY_LEVEL = 4,       // Attr Type = UINT16   Size = 2
        BATTERY_STATE = 5,       // Attr Type = UINT8    Size = 1
        LOCK_HW_FLAGS = 6,       // Attr Type = UINT8    Size = 1
        LOCK_FUNCTIONS = 7,       // Attr Type = UINT32   Size = 4
        ODOMETER = 8,       // Attr Type = UINT32   Size = 4
        LAST_KEYPRESS = 9,       // Attr Type = UINT8    Size = 1
        OPENINGS = 10,      // Attr Type = UINT8    Size = 0
        LOCK_STATE = 11,      // Attr Type = UINT8    Size = 1
        LOCK_MODEL = 12,      // Attr Type = UINT16   Size = 2
        CURRENT_TIME = 13,      // Attr Type = UINT32   Size = 4
        AUDIT_SEQ = 14,      // Attr Type = UINT32   Size = 4
        AUDIT_DATA = 15,      // Attr Type = OCTSTR   Size = 88
        AUDIT_CRC32 = 16,      // Attr Type = UINT32   Size = 4
        AUDIT_COUNT = 17       // Attr Type = UINT8    Size = 1
    };

    public enum LockCtrlClusterAttributes : UInt16
    {
        ZAC_STATUS = 0,        // Attr Type = UINT8    Size = 1   Desc = 0 not authenticated, 1 is authenticated
        REQUEST = 1,        // Attr Type = UINT8    Size = 1   Desc = 0=UNLOCK, 1=LOCK, 2=UNLATCH, 3=LITE_UNLOCK, 4=LITE_LOCK, 5=OPENING_MUTE, 6=OPENING_ON, 7=OPENING_TEST 
        AUDIT = 2,        // Attr Type = OCTSTR   Size = 90  Desc = write minus 2, read plus 2
        TRANS_ID = 3,        // Attr Type = UINT16   Size = 2
        DEVICE_ID = 4,        // Attr Type = UINT8    Size = 1
        AUDIT_CTRL = 5,        // Attr Type = UINT8    Size = 1
        AUDIT_RESTART = 6,        // Attr Type = UINT8    Size = 1
        DOOR_LIST = 7        // Attr Type = UINT8    Size = 1
    };

    public enum RssiClusterAttributes : UInt16
    {
        EPLEX_CLUSTER_RSSI = 39,        // Attr Type = UINT8    Size = 1
    };


    [StructLayout(LayoutKind.Sequential)]
    public struct ZB_SERIAL_HEADER
    {
        private Byte stx;
        private Byte functionCode;
        private Byte len;
        private Byte spare;
        private UInt16 srcNodeID;
        private UInt16 dstNodeID;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct ZB_SERIAL_FRAME
    {
        private ZB_SERIAL_HEADER serialHdr;
        private APS_HEADER       apsFrame;
        private ZCL_HEADER       ZCLHdr;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct ZB_CONTEXT
    {
        public Byte ZCLSeqNum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = ZigbeeFrame.AES_128_KEY_SCHEDULE_SIZE, ArraySubType = UnmanagedType.U4)]
        public UInt32[] OTAkeySchedule;
    };
}
