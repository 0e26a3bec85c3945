using Sig.DeviceAPI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using static System.BitConverter;
using static System.Linq.Enumerable;

namespace Sig.Driver.RLE
{
    /// <summary>
    /// This class implements a safe execution of encode and decode methods
    /// </summary>
    class BitmapRLEEncoding : SOI16
    {
        static void RunLengthEncodeBitmap(ref List<byte> result, Bitmap bitmap, PixelFormat pxlFormat)
        {
            ushort? prevpixel = null;
            ushort repetitions = 0;
            var output = result;

            void AddRaw() => output.AddRange(GetBytes(prevpixel.Value));
            void AddRLEHeader() => output.AddRange(GetBytes(SOI_16BIT_rleIndicator));
            void AddReps() => output.AddRange(GetBytes(repetitions));

            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    ushort curpixel = GetRGB565(bitmap.GetPixel(x, y));

                    if (prevpixel == null)
                    {
                        repetitions = 1;
                        prevpixel = curpixel;
                        continue;
                    }
                    if (prevpixel != curpixel && repetitions < 4 && prevpixel != SOI_16BIT_rleIndicator)
                    {
                        for (int i = 0; i < repetitions; i++) 
                            AddRaw();
                        repetitions = 1;
                        prevpixel = curpixel;
                        continue;
                    }
                    if (repetitions >= 0xFFFF || (prevpixel != curpixel && (repetitions >= 4 || prevpixel == SOI_16BIT_rleIndicator)))
                    {
                        AddRLEHeader();
                        AddReps();
                        AddRaw();
                        repetitions = 1;
                        prevpixel = curpixel;
                        continue;
                    }
                    repetitions++;
                }
            }

            if (repetitions >= 1)
            {
                AddRLEHeader();
                AddReps();
                AddRaw();
            }
        }

        public static Bitmap DecodeFromArray(byte[] bytearray)
        {
            var index = 0;
            var type = ToInt16(bytearray, index) & 0xFFFF;
            index += 2;
            var width = ToInt16(bytearray, index) & 0xFFFF;
            index += 2;
            var height = ToInt16(bytearray, index) & 0xFFFF;
            index += 2;
            var mode = ToInt16(bytearray, index);
            index += 2;

            if (type == 2)
            {
                var orientation = ToInt16(bytearray, 8);
                index += 2;
            }
            else if (type == 4)
                index += 1; // the one orientation byte

            var colorArgb = new List<int>();
            for (var i = index; i < bytearray.Count(); )
            {
                var colortest = ToUInt16(bytearray, i);

                i += 2;

                if (colortest == SOI_16BIT_rleIndicator)
                {
                    var colorRepCount = ToUInt16(bytearray, i);
                    i = i + 2;
                    var currentColor = ToUInt16(bytearray, i);
                    i = i + 2;

                    var c = GetARGBFromRGB565(currentColor);

                    for (var n = 0; n < colorRepCount; n++)
                    {
                        colorArgb.Add(ToInt32(c, 0));
                    }
                }
                else
                {
                    var c = GetARGBFromRGB565(colortest);
                    colorArgb.Add(ToInt32(c, 0));
                }

            }

            var bytegesamt = 0;

            var bitmap = new Bitmap(width, height);

            for (var i = 0; i < height; i++)
            {
                for (var j = 0; j < width; j++)
                {
                    var c = Color.FromArgb(colorArgb[i * width + j]);
                    bytegesamt += 4;
                    bitmap.SetPixel(j, i, c);
                }
            }

            return bitmap;
        }

        public static System.Drawing.Image Decode(string aSOIImage)
        {
            var bytes = File.ReadAllBytes(aSOIImage);
            return DecodeFromArray(bytes);
        }

        internal override MemoryStream Encode(Bitmap bitmap, DisplayOrientation orientation)
        {
            RleCompressedBmpV1  rcBmpV1 = default;
            if (orientation == DisplayOrientation.DEG_0 || orientation == DisplayOrientation.DEG_180)
            {
                rcBmpV1 = new RleCompressedBmpV1
                {
                    Width = bitmap.Width,
                    Height = bitmap.Height,
                    SoiType = TSoiHeaderType.SOIHT_SIMPLE_IMAGE,
                    Mode = TSoiColorFormat.SOIIHT_16BPPBGR565,
                    Compression = TCompressionType.BI_RLE8,
                    ColorUsed = 256,
                    ColorImportant = 0,
                    Content = new List<byte>()
                };
                rcBmpV1.WriteSimpleImageHeader();
            }
            else {
                rcBmpV1 = new RleCompressedBmpV1
                {
                    Width = bitmap.Width,
                    Height = bitmap.Height,
                    SoiType = TSoiHeaderType.SOIHT_SIMPLE_IMAGE_ORIENTATION,
                    Mode = TSoiColorFormat.SOIIHT_16BPPBGR565,
                    Content = new List<byte>()
                };
                if (orientation == DisplayOrientation.DEG_90)
                {
                    rcBmpV1.Orientation = 1;
                }
                else if (orientation == DisplayOrientation.DEG_270)
                {
                    rcBmpV1.Orientation = 3;
                }
                rcBmpV1.WriteRotatedImageHeader();
            }
            var pxlFormat = PixelFormat.Format32bppRgb | 
                     PixelFormat.Format32bppArgb |
                     PixelFormat.Format24bppRgb |
                     PixelFormat.Format8bppIndexed;
            if (!pxlFormat.HasFlag(bitmap.PixelFormat))
                throw new ArgumentException(
                    "The image must be in Format32bppRgb PixelFormat", 
                    "bmp");
            RunLengthEncodeBitmap(ref rcBmpV1.Content, bitmap, bitmap.PixelFormat);

            // convert array to memorystream
            var mStream = new MemoryStream(rcBmpV1.ToByteArray());
            return mStream;
        }

        internal override Bitmap Decode(MemoryStream encoded)
            => DecodeFromArray(encoded.ToArray());
    }
}
