/*
 * Encodes bitmaps into a 16-bit run-length stream, packing colours itself in GetInt16Color rather
 * than calling Codec.GetRGB565, and also decodes such a stream from a file. Encode first writes
 * the RleCompressedBmpV1 header into Content. RunLengthEncodeBitmap then appends literal pixels or
 * indicator records after it, and the whole list becomes the returned stream. Decode(string) reads
 * the header words, skips extra header bytes according to the type, and expands records into ARGB
 * values. It fails when the data holds fewer pixels than width times height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Sig.DeviceAPI.Internal.RLE

{
    internal class SOI16Safe : SOI16
    {
        /// <summary>
        /// 16bppBGR565 format color
        /// </summary>
        /// <param name="r"></param>
        /// <param name="g"></param>
        /// <param name="b"></param>
        /// <param name="a"></param>
        /// <returns></returns>
        private static ushort GetInt16Color(int r, int g, int b, int a) // 16bppBGR565
        {
            // Puts blue's top 5 bits in bits 11 to 15, green's top 6 in bits 5 to 10 and red's top
            // 5 in bits 0 to 4, dropping the low bits. Example: red 255 gives 0xF8 >> 3 = 0x001F,
            // green 255 gives 0xFC << 3 = 0x07E0, blue 255 gives 0xF8 << 8 = 0xF800.
            return (ushort)(((b & 0xF8) << 8) | ((g & 0xFC) << 3) | ((r & 0xF8) >> 3));
        }

        private static ushort GetInt16Color(Color c)
        {
            // Alpha is passed through but not used in the packing, so transparent and opaque
            // pixels of one colour encode alike.
            return GetInt16Color(c.R, c.G, c.B, c.A);
        }

        /// <summary>
        /// Same run rules as BitmapRLEEncoding: 1 to 3 repeats are written as literals, 4 or more
        /// (or any run of the 0xcafe colour itself) as a 0xcafe record, and runs are capped at 65535.
        /// </summary>
        private static void RunLengthEncodeBitmap(
            ref List<byte> result,
            Bitmap bitmap,
            PixelFormat pxlFormat
        )
        {
            // Stays null only until the first pixel, so the first-pixel branch runs once.
            UInt16? currentColor = null;
            UInt16 colorCount = 0;

            for (var row = 0; row < bitmap.Height; row++)
            {
                for (var col = 0; col < bitmap.Width; col++)
                {
                    // Next color index in list encoded to 565
                    var nextColor = GetInt16Color(bitmap.GetPixel(col, row));

                    // The current color is the first color
                    if (currentColor == null)
                    {
                        colorCount = 1;
                        currentColor = nextColor;
                    }
                    // The current color has just changed and there are less than 4 repetitions of the same color
                    else if (currentColor.Value != nextColor && colorCount < 4 && currentColor.Value != Codec.SOI_16BIT_rleIndicator)
                    {
                        // Example: three pure red pixels followed by a blue one write 0x001F three
                        // times, 6 bytes, the same size one record would take.
                        for (var i = 0; i < colorCount; i++)
                        {
                            // Write it moron
                            result.AddRange(BitConverter.GetBytes(currentColor.Value));
                        }

                        colorCount = 1;
                        currentColor = nextColor;
                    }
                    // The current color has been repeted 65535s 
                    // or the current color has just changed and there are more than 4 repetitions of the same color
                    else if (colorCount >= UInt16.MaxValue || (currentColor.Value != nextColor && (colorCount >= 4 || currentColor.Value == Codec.SOI_16BIT_rleIndicator)))
                    {
                        // Example: a run of 5 pure blue pixels becomes indicator, 5, 0xF800, each
                        // as a two-byte BitConverter word.
                        result.AddRange(BitConverter.GetBytes(Codec.SOI_16BIT_rleIndicator));
                        result.AddRange(BitConverter.GetBytes((UInt16)colorCount));
                        result.AddRange(BitConverter.GetBytes(currentColor.Value));
                        // After a split at 65535 the current pixel starts the new run even if its
                        // colour matches. A run of 70000 equal pixels therefore yields records of
                        // 65535 and 4465.
                        colorCount = 1;
                        currentColor = nextColor;
                    }
                    // If it wasn't previously encoded then the color is repeating itself
                    else
                    {
                        // Only unchanged colours below the 65535 cap reach here, so the count
                        // cannot overflow.
                        colorCount++;
                    }
                }
            }

            // Save the pending encodes
            if (colorCount >= 1)
            {
                // The final run is always written as a record, whatever its length. An empty
                // bitmap leaves the count at 0 and adds nothing.
                result.AddRange(BitConverter.GetBytes(Codec.SOI_16BIT_rleIndicator));
                result.AddRange(BitConverter.GetBytes(colorCount));
                result.AddRange(BitConverter.GetBytes(currentColor.GetValueOrDefault()));
            }
        }

        /// <summary>
        /// Orientations 0 and 180 get the simple header without an orientation byte. 90 and 270 get
        /// the extended header carrying ImageRotation's value.
        /// </summary>
        internal override MemoryStream Encode(Bitmap bitmap, DisplayOrientation orientation)
        {
            RleCompressedBmpV1 compressedBmp = new RleCompressedBmpV1();
            if (orientation == DisplayOrientation.DEG_0 || orientation == DisplayOrientation.DEG_180) {
                compressedBmp.Width = bitmap.Width;
                compressedBmp.Height = bitmap.Height;
                compressedBmp.SoiType = TSoiHeaderType.SOIHT_SIMPLE_IMAGE;
                compressedBmp.Mode = TSoiColorFormat.SOIIHT_16BPPBGR565;
                compressedBmp.Compression = TCompressionType.BI_RLE8;
                compressedBmp.ColorUsed = 256;
                compressedBmp.ColorImportant = 0;
                // Content must exist before the header write, which clears the list and appends
                // the header words.
                compressedBmp.Content = new List<byte>();
                compressedBmp.WriteSimpleImageHeader();
            }
            else {
                compressedBmp.Width = bitmap.Width;
                compressedBmp.Height = bitmap.Height;
                compressedBmp.SoiType = TSoiHeaderType.SOIHT_SIMPLE_IMAGE_ORIENTATION;
                compressedBmp.Mode = TSoiColorFormat.SOIIHT_16BPPBGR565;
                // Stored as 1 for 90 and 3 for 270. Any other orientation here keeps the struct
                // default of 0.
                if (orientation == DisplayOrientation.DEG_90) {
                    compressedBmp.Orientation = (int)ImageRotation.DEG_90;
                }
                else if (orientation == DisplayOrientation.DEG_270) {
                    compressedBmp.Orientation = (int)ImageRotation.DEG_270;
                }
                compressedBmp.Content = new List<byte>();
                compressedBmp.WriteRotatedImageHeader();
                
            }
            // The check passes only when all bits of the bitmap's PixelFormat lie within this
            // union of three formats; otherwise it throws before encoding.
            PixelFormat expandedPixelMask = PixelFormat.Format32bppArgb |
                                    PixelFormat.Format24bppRgb |
                                    PixelFormat.Format32bppRgb;

            if (!expandedPixelMask.HasFlag(bitmap.PixelFormat))
                throw new ArgumentException("The image must be in Format32bppRgb PixelFormat", "bmp");

            // Pixel data is appended after the header in the same list, so ToByteArray yields the
            // complete stream.
            RunLengthEncodeBitmap(ref compressedBmp.Content, bitmap, bitmap.PixelFormat);

            return new MemoryStream(compressedBmp.ToByteArray());
        }

        /// <summary>
        /// Reads the whole file into memory and decodes it the same way
        /// BitmapRLEEncoding.DecodeFromArray does.
        /// </summary>
        public static System.Drawing.Image Decode(string aSOIImage)
        {
            var bytearray = File.ReadAllBytes(aSOIImage);
            int offset = 0;

            // The 0xffff mask undoes sign extension, so header values range from 0 to 65535; for
            // example, 0xFFFF reads as 65535 rather than -1.
            int soi_type = BitConverter.ToInt16(bytearray, offset)
                           & 0xffff;
            offset += 2;
            int width = BitConverter.ToInt16(bytearray, offset)
                        & 0xffff;
            offset += 2;
            int height = BitConverter.ToInt16(bytearray, offset)
                         & 0xffff;
            offset += 2;
            // The colour mode word is skipped; every pixel is treated as 565.
            BitConverter.ToInt16(bytearray, offset);
            offset += 2;

            // Type 2 adds two bytes before the pixels, so pixel data starts at offset 10; type 4
            // adds its one orientation byte.
            if (soi_type == 2)
            {
                BitConverter.ToInt16(bytearray, 8);
                offset += 2;
            }
            else if (soi_type == 4)
                offset += 1;


            var colorList = new List<Int32>(); // 32-bppARGB
            // A long avoids int overflow, since the largest header dimensions give 65535 times
            // 65535 pixels.
            long pixelCount = (long)width * height;

            // Ends at the end of the file or when the pixel total is reached; words beyond that
            // are not read.
            while (offset < bytearray.Length && colorList.Count < pixelCount)
            {
                var nextValue = BitConverter.ToUInt16(bytearray, offset);
                offset += 2; // 2 bytes

                // Next UInt16 is the repeats
                if (nextValue == Codec.SOI_16BIT_rleIndicator)
                {
                    // After the indicator come the repeat count and then the colour, each a 16-bit
                    // word.
                    var repeats = BitConverter.ToUInt16(bytearray, offset);
                    offset += 2; // 2 bytes

                    var color565 = BitConverter.ToUInt16(bytearray, offset);
                    offset += 2; // 2 bytes

                    var colorARGB = Codec.GetARGBFromRGB565(color565);

                    // The pixel total caps the repeats, so an oversized final record cannot add
                    // colours past the image.
                    for (var i = 0; i < repeats && colorList.Count < pixelCount; i++)
                    {
                        colorList.Add(BitConverter.ToInt32(colorARGB, 0));
                    }
                }
                else
                {
                    // Without the indicator, the word is a single literal pixel.
                    colorList.Add(BitConverter.ToInt32(Codec.GetARGBFromRGB565(nextValue), 0));
                }
            }

            // A file that runs out before width times height pixels throws instead of returning a
            // partly filled bitmap.
            if (colorList.Count < pixelCount)
                throw new InvalidDataException("The image data does not contain enough pixels for its dimensions");

            int i2 = 0;
            var bitmap = new Bitmap(width, height);

            for (var row = 0; row < height; row++)
            {
                for (var col = 0; col < width; col++)
                {
                    // Row-major index: with width 8, column 5 of row 1 is entry 13.
                    var color = Color.FromArgb(colorList[(row * width) + col]);
                    i2 += 4;
                    bitmap.SetPixel(col, row, color);
                }
            }

            return bitmap;
        }
    }
}
