/*
 * Copies a bitmap's pixels into a new byte array: it locks them as 24-bit RGB, copies the whole
 * locked buffer in one call, then unlocks the bitmap.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace EVVETIA.GEN.Tools {
    /// <summary>
    /// Defines a class containing the Image Manipulation methods.
    /// </summary>
    public class ImageConversion {
        public byte[] BmpToBytes_Unsafe(Bitmap bmp) {
            BitmapData bmpdata = bmp.LockBits(new Rectangle(new Point(), bmp.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            // Stride is the padded row width in bytes, so the array includes row padding; for
            // example, width 3 gives 9 pixel bytes but a stride of 12.
            int numbytes = bmpdata.Stride * bmp.Height;
            byte[] bytedata = new byte[numbytes];
            Marshal.Copy(bmpdata.Scan0, bytedata, 0, numbytes);
            bmp.UnlockBits(bmpdata);

            return bytedata;
        }
    }
}
