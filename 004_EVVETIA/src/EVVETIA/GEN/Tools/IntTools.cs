using System;

namespace EVVETIA.GEN.Tools
{
    public static class IntTools
    {
        public static ulong ReverseBytes(ulong inVal)
        {

            ulong rVal = 0;

            for (int i = 0; i < 8; i++)
            {
                rVal *= 256;
                rVal += inVal % 256;
                inVal /= 256;
            }
            return rVal;
        }

        public static bool ConvertUI64ToBytes(ulong val, ref Byte[] buf)
        {
            //buf must have min size of 8
            //i.e.  Byte[] buf = new Byte[8]
            //then you can call  ConvertUI64ToBytes(mod_id, ref buf)
            //then you can look at the binary value stored in buf
            if (buf == null)
            {
                buf = new Byte[8];
            }

            if (buf.Length < 8)
            {
                buf = new Byte[8];
            }

            for (int i = 7; i >= 0; i--)
            {
                buf[i] = Convert.ToByte(val % 256);
                val /= 256;
            }
            return true;
        }
    }
}
