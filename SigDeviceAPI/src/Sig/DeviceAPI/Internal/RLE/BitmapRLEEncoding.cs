/*
 * Converts between System.Drawing bitmaps and a 16-bit run-length stream. The stream starts with
 * an 8-byte header of four BitConverter words (type, width, height, colour mode) and an optional
 * orientation byte, followed by pixels in row-major order. Encode builds the header in an
 * RleCompressedBmpV1's Content list, and RunLengthEncodeBitmap then appends the pixel words to
 * that same list, so the header has to be written first. Each pixel run becomes either literal 565
 * words or an indicator record, depending on its length. DecodeFromArray reverses this for both
 * Decode overloads, expanding runs until width times height colours are collected.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Linq;

namespace Sig.DeviceAPI.Internal.RLE
{
    internal class BitmapRLEEncoding : SOI16
    {
        /// <summary>
        /// Walks the pixels row by row, left to right, tracking the colour and length of the
        /// current run. A run of 1 to 3 pixels becomes that many literal words. A run of 4 or more,
        /// a run that reaches 65535, or any run whose colour equals the indicator becomes
        /// indicator, count, colour, because a literal indicator word would be read back as the
        /// start of a record. Example: A A B B B B C gives A, A, then indicator 4 B, and the
        /// trailing C is flushed as indicator 1 C.
        /// </summary>
        private static void RunLengthEncodeBitmap(
            ref List<byte> result,
            Bitmap bitmap,
            PixelFormat pxlFormat
        )
        {
            // Null means no pixel has been read yet; the first pixel sets it and it never returns
            // to null.
            UInt16? currentColor = null;
            UInt16 colorCount = 0;

            for (var row = 0; row < bitmap.Height; row++)
            {
                for (var col = 0; col < bitmap.Width; col++)
                {
                    // Next color index in list encoded to 565
                    var nextColor = Codec.GetRGB565(bitmap.GetPixel(col, row));

                    // The current color is the first color
                    if (currentColor == null)
                    {
                        colorCount = 1;
                        currentColor = nextColor;
                    }
                    // The current color has just changed and there are less than 4 repetitions of the same color
                    else if (currentColor.Value != nextColor && colorCount < 4 && currentColor.Value != Codec.SOI_16BIT_rleIndicator)
                    {
                        // A literal takes 2 bytes and a record takes 6, so runs under 4 are never
                        // larger when written out (3 literals equal one record).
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
                        // The count is tested before the colour, so a run reaching 65535 is closed
                        // as a record and the current pixel starts a new run with count 1, which
                        // keeps the count within UInt16.
                        result.AddRange(BitConverter.GetBytes(Codec.SOI_16BIT_rleIndicator));
                        result.AddRange(BitConverter.GetBytes((UInt16)colorCount));
                        result.AddRange(BitConverter.GetBytes(currentColor.Value));
                        colorCount = 1;
                        currentColor = nextColor;
                    }
                    // The current color is repeated itself
                    else
                    {
                        // Reached only when the colour is unchanged and the count is below 65535,
                        // so this increment cannot overflow.
                        colorCount++;
                    }
                }
            }

            // The last run is always flushed as a record, even with 1 to 3 pixels. For a bitmap
            // with no pixels the count stays 0 and nothing follows the header.
            if (colorCount >= 1)
            {
                result.AddRange(BitConverter.GetBytes(Codec.SOI_16BIT_rleIndicator));
                result.AddRange(BitConverter.GetBytes(colorCount));
                result.AddRange(BitConverter.GetBytes(currentColor.GetValueOrDefault()));
            }
        }

        /// <summary>
        /// Decodes the RLE Bitmap provided by the device
        /// </summary>
        /// <param name="bytearray"> RLE Bitmap provided by the device</param>
        /// <returns></returns>

        public static Bitmap DecodeFromArray(byte[] bytearray)
        {
            int offset = 0;

            // Masking the sign-extended Int16 with 0xffff gives 0 to 65535, so a stored 0x8000
            // reads as 32768 rather than -32768.
            int soiType = BitConverter.ToInt16(bytearray, offset) & 0xffff;
            offset += 2;
            int width = BitConverter.ToInt16(bytearray, offset) & 0xffff;
			offset += 2;
			int height = BitConverter.ToInt16(bytearray, offset) & 0xffff;
			offset += 2;
			// The colour mode word is read and discarded; pixels are always decoded as 565.
			BitConverter.ToInt16(bytearray, offset);
			offset += 2;

			// Type 2 skips one more word, two bytes, after the 8-byte header, so pixel data starts
			// at offset 10; type 4 skips its one orientation byte.
			if (soiType == 2)
			{
				BitConverter.ToInt16(bytearray, 8);
				offset += 2;
			}
			else if (soiType == 4)
				offset += 1;


            var colorList = new List<Int32>(); // 32-bppARGB
            // Kept as long so the product cannot overflow int: 65535 by 65535 is about 4.29
            // billion.
            long pixelCount = (long)width * height;

            // Stops at the end of the data or once width times height colours exist, so any
            // surplus trailing words are ignored.
            while (offset < bytearray.Count() && colorList.Count < pixelCount)
            {
                var nextValue = BitConverter.ToUInt16(bytearray, offset);
                offset += 2;

                // A record is three words: the indicator, the repeat count, then the colour.
                if (nextValue == Codec.SOI_16BIT_rleIndicator)
                {
                    var repeats = BitConverter.ToUInt16(bytearray, offset);
                    offset += 2;

                    var color565 = BitConverter.ToUInt16(bytearray, offset);
                    offset += 2;

                    var colorARGB = Codec.GetARGBFromRGB565(color565);

                    // Repeats are clamped at the pixel total, so a record running past the image's
                    // end adds only the pixels that fit.
                    for (var i = 0; i < repeats && colorList.Count < pixelCount; i++)
                    {
                        colorList.Add(BitConverter.ToInt32(colorARGB, 0));
                    }
                }
                else
                {
                    // Any other word is one literal pixel.
                    colorList.Add(BitConverter.ToInt32(Codec.GetARGBFromRGB565(nextValue), 0));
                }
            }

            // Short data is rejected here instead of leaving part of the bitmap unset.
            if (colorList.Count < pixelCount)
                throw new InvalidDataException("The image data does not contain enough pixels for its dimensions");

            int i2 = 0;
            var bitmap = new Bitmap(width, height);

            for (var row = 0; row < height; row++)
            {
                for (var col = 0; col < width; col++)
                {
                    // Row-major index: with width 10, column 3 of row 2 is entry 23.
                    var color = Color.FromArgb(colorList[row * width + col]);
                    i2 += 4;
                    bitmap.SetPixel(col, row, color);
                }
            }

            return bitmap;
        }

        /// <param name="aSOIImage"> RLE image in the file system</param>
        public static System.Drawing.Image Decode(string aSOIImage)
        {
            return DecodeFromArray(File.ReadAllBytes(aSOIImage));
        }

        /// <summary>
        /// Orientations 0 and 180 share the simple 8-byte header, so 180 is not recorded in the
        /// output. The other orientations get the extended header, which ends with an orientation
        /// byte.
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
                // Content must be assigned before the header write, which clears it and then
                // appends the four words.
                compressedBmp.Content = new List<byte>();
                compressedBmp.WriteSimpleImageHeader();
            }
            else {
                compressedBmp.Width = bitmap.Width;
                compressedBmp.Height = bitmap.Height;
                compressedBmp.SoiType = TSoiHeaderType.SOIHT_SIMPLE_IMAGE_ORIENTATION;
                compressedBmp.Mode = TSoiColorFormat.SOIIHT_16BPPBGR565;

                // 90 degrees is stored as 1 and 270 as 3. Any other orientation reaching this
                // branch leaves Orientation at the struct default of 0.
                if (orientation == DisplayOrientation.DEG_90) {
                    compressedBmp.Orientation = 1;
                }
                else if (orientation == DisplayOrientation.DEG_270) {
                    compressedBmp.Orientation = 3;
                }
				
                compressedBmp.Content = new List<byte>();
                compressedBmp.WriteRotatedImageHeader();
                
            }
            
            // HasFlag passes only when every bit of the bitmap's PixelFormat is also set in this
            // union of three formats; any other format throws before a pixel is read.
            PixelFormat expandedPixelMask = PixelFormat.Format32bppArgb |
                                    PixelFormat.Format24bppRgb |
                                    PixelFormat.Format32bppRgb;

            if (!expandedPixelMask.HasFlag(bitmap.PixelFormat))
                throw new ArgumentException("The image must be in Format32bppRgb PixelFormat", "bmp");
            // Pixel words go into the same Content list right after the header, and ToByteArray
            // returns both as one buffer.
            RunLengthEncodeBitmap(ref compressedBmp.Content, bitmap, bitmap.PixelFormat);
            return new MemoryStream(compressedBmp.ToByteArray());
        }

        internal override Bitmap Decode(MemoryStream encoded)
        {
            return DecodeFromArray(encoded.ToArray());
        }
    }
}
