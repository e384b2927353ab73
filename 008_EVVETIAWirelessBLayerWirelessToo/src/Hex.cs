using System;

namespace EVVETIA.Wireless.BLayer.WirelessTools
{
    /// <summary>
    /// Hex display of byte arrays (gateway MAC keys): two upper-case digits a byte, no separator,
    /// the same text as BitConverter.ToString(bytes).Replace("-", "")
    /// </summary>
    public class Hex
    {
        public void ConvertByteArrayToHexDisplayString(byte[] data, ref string sOut)
        {
            sOut = data == null ? string.Empty : BitConverter.ToString(data).Replace("-", "");
        }
    }

    public static class HexEncoding
    {
        /// <summary>
        /// True when both arrays hold the same bytes
        /// </summary>
        public static bool CompareByteArrays(byte[] a1, byte[] a2)
        {
            if (a1 == null || a2 == null)
                return a1 == a2;
            if (a1.Length != a2.Length)
                return false;
            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                    return false;
            }
            return true;
        }
    }
}
