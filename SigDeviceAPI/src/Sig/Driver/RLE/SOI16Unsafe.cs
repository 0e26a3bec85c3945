/*
 * Turns a bitmap into a stream of 16-bit pixel values with a BGR565 header in front. Encode first
 * builds the header according to the display orientation, then converts the bitmap to a 32-bit
 * format. It then locks the bitmap's bits and hands ApplyPixelAction a callback that appends two
 * bytes per value to the same stream. The returned stream is positioned after the last byte
 * written.
 */
using System;                   //  basically used
using System.Drawing;           //  basically used
using System.Drawing.Imaging;   //  basically used
using System.IO;
using Sig.DeviceAPI;

using static System.BitConverter;

namespace Sig.Driver.RLE
{
    using Helper;

    class SOI16Unsafe : SOI16
    {
        private static void EncodeBitmap(MemoryStream stream, Bitmap bitmap)
        {
            // The callback closes over the header stream, so pixel values land directly after the
            // 8 or 9 header bytes.
            void writeShort(UInt16 number) => stream.Write(GetBytes(number), 0, 2);
            // The lock uses the bitmap's own pixel format, which after Encode's conversion is the
            // 32-bit one.
            BitmapData bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly, bitmap.PixelFormat);

            ApplyPixelAction(bitmapData, writeShort);

            bitmap.UnlockBits(bitmapData);

        }

        private static PixelFormat GetSupportedPixelFormats()
            => PixelFormat.Format32bppArgb
             | PixelFormat.Format32bppRgb
             | PixelFormat.Format24bppRgb
             | PixelFormat.Format8bppIndexed;

        private static MemoryStream
            GetHeader(DisplayOrientation orientation, int width, int height)
        {
            MemoryStream tmemStrm;
            // DEG_0 and DEG_180 get the 8-byte header with no orientation byte; every other value
            // takes the 9-byte path, DEG_90 as orientation 1 and DEG_270 as 3.
            if (orientation == DisplayOrientation.DEG_0
             || orientation == DisplayOrientation.DEG_180)
                tmemStrm = RleCompressedBmpV1.GetSimpleImageHeader(
                     TSoiHeaderType.SOIHT_SIMPLE_IMAGE,
                     width,
                     height,
                     TSoiColorFormat.SOIIHT_16BPPBGR565);
            else
                tmemStrm = RleCompressedBmpV1.GetRotatedImageHeader(
                     TSoiHeaderType.SOIHT_SIMPLE_IMAGE_ORIENTATION,
                     width,
                     height,
                     TSoiColorFormat.SOIIHT_16BPPBGR565,
                     ConvertToSOIOrientation(orientation));
            return tmemStrm;
        }

        internal override MemoryStream 
            Encode(Bitmap bitmap, DisplayOrientation orientation)
        {
            // The header takes its dimensions from the input bitmap, read before the conversion
            // replaces it.
            int width = bitmap.Width;
            int height = bitmap.Height;

            // convert to format 32bpprgb
            MemoryStream tmemStrm 
                = GetHeader(orientation, width, height);
            // Converting here means the locked data always has a 32-bit layout, whatever format
            // the caller passed.
            bitmap = BitmapHelper.ToFormat32bpp(bitmap);
            EncodeBitmap(tmemStrm, bitmap);
            return tmemStrm;
        }
    }
}
