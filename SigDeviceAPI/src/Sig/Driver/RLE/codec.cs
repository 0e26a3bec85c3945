/*
 * Shared base for image codecs. Subclasses supply the length calculations, encoding and decoding.
 * The base combines these into total size estimates, shrinks a bitmap until its estimate fits the
 * available memory, and converts between 8-bit channels and 16-bit 565 pixels. ResizedBitmap
 * relies on CalcRequiredMemSize, which calls both abstract length methods; a content length that
 * is not positive makes ResizedBitmap return null.
 */
using System;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.IO;
using Sig.DeviceAPI;

namespace Sig.Driver.RLE
{
    using Helper;

    /// <summary>
    /// This class provides basic helper functions for easier en- and decoding
    /// </summary>
    abstract class Codec                                // base
    {
        protected const ushort SOI_16BIT_rleIndicator = 51966;
        private const ushort SOI_8BIT_rleIndicator = 165;

        internal abstract long CalculateEncodedContentLength(Bitmap bitmap);
        internal abstract long CalculateDecodedLength(Bitmap bitmap);

        internal abstract MemoryStream 
                Encode(Bitmap bitmap, DisplayOrientation orientation);
        internal abstract Bitmap Decode(MemoryStream encoded);

        /// <summary>
        /// Only DEG_90 and DEG_270 map to nonzero codes; DEG_180 and any other value give 0.
        /// </summary>
        internal static int ConvertToSOIOrientation(DisplayOrientation orientation)
        {
            switch (orientation)
            {
                case DisplayOrientation.DEG_90:
                    return 1;
                case DisplayOrientation.DEG_270:
                    return 3;
                default:
                    return 0;
            }
        }
        /// <summary>
        /// 8 and 9 match the simple and rotated header lengths; any other orientation value is
        /// sized at 32.
        /// </summary>
        internal static long
            CalculateHeaderSize(DisplayOrientation orientation)
        {
            switch (orientation)
            {
                case DisplayOrientation.DEG_0:
                case DisplayOrientation.DEG_180:
                    return 8;
                case DisplayOrientation.DEG_90:
                case DisplayOrientation.DEG_270:
                    return 9;
                default:
                    return 32;
            }
        }
        internal long CalculateEncodedLength(Bitmap bitmap,
            DisplayOrientation orientation)
        {
            long content;
            long nheader;
            content = CalculateEncodedContentLength(bitmap);
            // A negative content length is passed through unchanged as a failure signal, with no
            // header added; zero still gets the header.
            if (content < 0) return content;
            else nheader = CalculateHeaderSize(orientation);
            return content + nheader;
        }

        internal (bool ok, long bytesNeeded) 
            CalcRequiredMemSize(Bitmap bitmap)
        {
            long contentSize 
                = CalculateEncodedContentLength(bitmap);
            long encodedSize 
                = CalculateDecodedLength(bitmap);
            // For example, 1000 content bytes plus 2000 decoded bytes gives 3000, and ok is true
            // because 1000 is positive.
            long requiredSize = contentSize + encodedSize;
            return (0 < contentSize, requiredSize);
        }

        private static Bitmap ShrinkedBitmap(Bitmap bitmap, int tenths = 9)
        {
            // Integer division truncates, so a 205x101 bitmap at 9 tenths becomes 184x90.
            int width = (tenths * bitmap.Width) / 10;
            int height = (tenths * bitmap.Height) / 10;
            return BitmapHelper
                .ResizeKeepingAspectRatio(bitmap, width, height);
        }

        private static bool 
            HasEnoughMemory(long availableRAM, long estimatedRLESize)
        {
            // The estimate may exceed the available RAM by up to 65536 bytes; with 100000
            // available, anything below 165536 fits.
            long preallocated_memory = 1<<16;

            return estimatedRLESize < availableRAM + preallocated_memory;
        }

        internal Bitmap ResizedBitmap
            (long availableRAM, Bitmap bitmap)
        {
            var (ok, bytesNeeded) = 
                CalcRequiredMemSize(bitmap);
            // Each recursion shrinks the bitmap by a tenth and re-estimates, until it fits or the
            // length turns non-positive, which yields null.
            if (ok && !HasEnoughMemory
                (availableRAM, bytesNeeded))
                return ResizedBitmap
                    (availableRAM
                    , ShrinkedBitmap(bitmap));
            else if (ok) return bitmap;
            else return null;
        }

        internal static ushort 
            GetRGB565(int red, int green, int blue)
        {
            // Blue's top 5 bits go to bits 11-15, green's top 6 to bits 5-10, red's top 5 to bits
            // 0-4; pure red (255,0,0) gives 31.
            return (ushort)(
                  ((blue & 0b11111000) << 8)
                | ((green & 0b11111100) << 3)
                | ((red & 0b11111000) >> 3)
            );
        }

        internal static ushort GetRGB565(Color color)
            => GetRGB565(color.R, color.G, color.B);

        protected static byte[] GetARGBFromRGB565(ushort rgb565pixel)
        {
            byte a = 0xFF;
            // Decoding treats the low 5 bits as r's source in reverse: bits 0-4 become b and bits
            // 11-15 become r, each scaled to 0-255 with rounding, so 31 becomes 255 and 16 becomes
            // 132.
            int ib5 = rgb565pixel & 0x1f;
            int ig6 = (rgb565pixel >> 5) & 0x3f;
            int ir5 = (rgb565pixel >> 11) & 0x1f;
            byte r = (byte)((ir5 * 255 + 15) / 31);
            byte g = (byte)((ig6 * 255 + 31) / 63);
            byte b = (byte)((ib5 * 255 + 15) / 31);
            return new byte[] { r, g, b, a };
        }
        protected static int GetARGBFromRGB565AsInt(ushort rgb565pixel)
        {
            var values = GetARGBFromRGB565(rgb565pixel);
            // ToInt32 uses machine byte order; on a little-endian machine {r,g,b,0xFF} becomes
            // 0xFFbbggrr, with alpha in the top byte.
            return BitConverter.ToInt32(values, 0);
        }

        /// <summary>
        /// FromArgb reads the lowest byte as blue and bits 16-23 as red, which undoes the swap made
        /// in encoding: 31 decodes to b=255, lands in bits 16-23, and comes back as pure red.
        /// </summary>
        internal static Color GetColorFromRGB565(ushort rgb565Black)
            => Color.FromArgb(
                GetARGBFromRGB565AsInt(rgb565Black)
            );
    }
}
