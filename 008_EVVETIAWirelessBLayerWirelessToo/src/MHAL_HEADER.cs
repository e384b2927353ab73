/*
 * Defines a fixed binary message header for marshalling between managed code and a byte buffer. It
 * holds five 32-bit values, two 16-bit identifiers and four single bytes. Fields are laid out in
 * declaration order with no padding.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Pack = 1 with sequential layout puts the fields back to back, so the header is 20 + 4 + 4 =
    /// 28 bytes. Reordering or retyping a field changes every following offset.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
    internal struct MHAL_HEADER
    {
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public uint MHAL_hubClass;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public uint msgTimestamp;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public uint expiryTime;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        public uint transactionID;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)]
        public uint ExternalDeviceID;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
        public ushort hubID;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
        public ushort deviceID;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte deviceType;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte msgTag;
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte priority;
        /// <summary>
        /// This last byte is part of the 28-byte layout, so removing it shrinks the header by one
        /// byte.
        /// </summary>
        [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public byte unused1;
    }
}
