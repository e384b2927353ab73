/*
 * Overlays a 16-byte binary record whose fields are pinned to explicit byte offsets, so
 * marshalling maps each field to a fixed position.
 */
namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Offsets run 0–3 for the 32-bit length, 4–11 for four 16-bit values, 12 for the type byte and
    /// 13–15 for padding. The total is 16 bytes.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Pack=1)]
    public struct MHAL_INTERROGATION
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public uint dumpLen;
        [System.Runtime.InteropServices.FieldOffset(4)]
        public ushort pointer;
        [System.Runtime.InteropServices.FieldOffset(6)]
        public ushort XPKcomb1;
        [System.Runtime.InteropServices.FieldOffset(8)]
        public ushort XPKcomb2;
        [System.Runtime.InteropServices.FieldOffset(10)]
        public ushort XPKcomb3;
        [System.Runtime.InteropServices.FieldOffset(12)]
        public byte dumpType;
        [System.Runtime.InteropServices.FieldOffset(13)]
        public byte pad1;
        [System.Runtime.InteropServices.FieldOffset(14)]
        public byte pad2;
        [System.Runtime.InteropServices.FieldOffset(15)]
        public byte pad3;
    }
}
