/*
 * Compares pixel data byte for byte through the C runtime's memcmp, copies with its memcpy, checks
 * images against the shared white buffer from BitmapBuffer.Blank, and fills arrays with one value.
 * An image counts as blank when every pixel equals opaque white at the same size.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Engine.Navigator.SelneTro.SDK.ImageUtils
{
    internal static class ImageHelper
    {
        [DllImport("msvcrt.dll", EntryPoint = "memcmp", CallingConvention = CallingConvention.Cdecl)]
        private static extern int winmemcmp(IntPtr b1, IntPtr b2, int count);

        [DllImport("msvcrt.dll", EntryPoint = "memcpy", CallingConvention = CallingConvention.Cdecl)]
        private static extern int winmemcpy(IntPtr dest, IntPtr src, int count);

        public static int MemCmp(IntPtr b1, IntPtr b2, int count)
        {
            return winmemcmp(b1, b2, count);
        }

        public static int MemCpy(IntPtr dest, IntPtr src, int count)
        {
            return winmemcpy(dest, src, count);
        }

        public static bool IsBlankImage(BitmapBuffer buffer)
        {
            // Blank returns a buffer of exactly this width and height, so the size checks pass and
            // only the pixels decide.
            var blank = BitmapBuffer.Blank(buffer.Width, buffer.Height);
            return AreBitmapsEqual(buffer, blank);
        }

        public static bool IsBlankImage(Bitmap bmp)
        {
            // Only the wrapping Bitmap is disposed; the white array stays shared. The Bitmap path
            // also compares pixel formats, so an input that is not Format32bppArgb returns false.
            using (var blank = BitmapBuffer.Blank(bmp.Width, bmp.Height).GetBitmap())
                return AreBitmapsEqual(bmp, blank);
        }

        public static bool AreBitmapsEqual(BitmapBuffer buffer1, BitmapBuffer buffer2)
        {
            // Equal pixel count and equal width imply equal height whenever width is non-zero.
            if ((buffer1.PixelCount != buffer2.PixelCount) || (buffer1.Width != buffer2.Width))
                return false;

            return MemCmp(buffer1.Scan0, buffer2.Scan0, buffer1.ByteCount) == 0;
        }

        public static bool AreBitmapsEqual(Bitmap bmp1, Bitmap bmp2)
        {
            if (bmp1.Size != bmp2.Size || bmp1.PixelFormat != bmp2.PixelFormat)
                return false;

            BitmapData data1 = bmp1.LockBits(new Rectangle(0, 0, bmp1.Width, bmp1.Height), ImageLockMode.ReadOnly, bmp1.PixelFormat);
            try
            {
                // Locked inside the outer try, so the first bitmap is unlocked even if this lock
                // throws.
                BitmapData data2 = bmp2.LockBits(new Rectangle(0, 0, bmp2.Width, bmp2.Height), ImageLockMode.ReadOnly, bmp2.PixelFormat);
                try
                {
                    return MemCmp(data1.Scan0, data2.Scan0, data1.Stride * data1.Height) == 0;
                }
                finally
                {
                    bmp2.UnlockBits(data2);
                }
            }
            finally
            {
                bmp1.UnlockBits(data1);
            }
        }

        public static void MemSet<T>(T[] array, T elem)
        {
            int length = array.Length;
            if (length == 0)
                return;

            array[0] = elem;

            int offset = 1;
            // Doubles the filled prefix each pass, then copies the rest: for length 10, copies of
            // 1, 2 and 4 fill indices 0 to 7, and the last copy fills 8 and 9. Length 1 skips the
            // loop and the final copy moves nothing.
            for (; offset <= length/2; offset *= 2)
                System.Array.Copy(array, 0, array, offset, offset);

            System.Array.Copy(array, 0, array, offset, length - offset);
        }
    }
}
