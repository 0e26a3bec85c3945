/*
 * Turns a Skia image into the SOI byte format and back: a header of 16-bit fields followed by
 * run-length encoded BGR565 pixels. GetSoiHeaders picks one of four header layouts from whether a
 * transparent colour and an orientation are given. SOI16.SoiEncode then appends the encoded pixels
 * right after the header in the same stream. RleWrite is the single encoder, shared by SoiEncode
 * and the size calculation, so computed lengths match the written output. Decode reads the header
 * back, skips its optional fields and paints the pixels in row-major order onto a new surface.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LanguageExt;
using SkiaSharp;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.RLE
{
    /// <summary>SOI extension to write 16 bit values.</summary>
    internal static class MemoryStreamEx {
        /// <summary>Writes a 16 uint to the current stream and advances the current
        /// position of this stream by 2 bytes.</summary>
        internal static void WriteShort(this MemoryStream stream, ushort number) {
            // BitConverter gives the bytes in the machine's byte order, and Decode reads them back
            // with BitConverter, so both sides use the same order.
            stream.Write(BitConverter.GetBytes(number), 0, 2);
        }
    }
    
    /// <summary>Builds the SOI header for raw image data.
    /// Type    Name                    Description	
    /// enum    SOIHT_TYPE              Specifying header type (simple, transparent, orientation, transparent and orientation).
    /// short   width                   The width of the bitmap in pixels
    /// short   height                  The height of the bitmap in pixels
    /// short   SOICOLORFORMAT          Specify the encoding format of the raw bitmap data.
    /// short   transparentColor        Optional RGB565 color used for transparency.
    /// byte    orientation             Optional display orientation.
    /// </summary>
    internal class GetSoiHeaders
    {
        /// <summary>
        /// Writes the 8 bytes common to all layouts: type, width, height and colour format. Width
        /// and height are cast to ushort, so values above 65535 wrap. The stream is left positioned
        /// at its end, so the other builders can append their optional fields.
        /// </summary>
        static MemoryStream GetHeader(TSoiHeaderType soiType, TSoiColorFormat pixelFormat, int width, int height) {
            MemoryStream soiStream = new MemoryStream();

            soiStream.WriteShort((ushort) soiType);
            soiStream.WriteShort((ushort) width);
            soiStream.WriteShort((ushort) height);
            soiStream.WriteShort((ushort) pixelFormat);
            return soiStream;
        }

        /// <summary>
        /// This is the layout with no transparency and no orientation. Only this path checks for
        /// the 2 bpp format, and for it writes the extended 2 bpp layout instead of the plain 8
        /// bytes.
        /// </summary>
        static MemoryStream GetHeader(TSoiColorFormat pixelFormat, int width,
            int height) {
            
            return IsSOIIHT_2BPP(pixelFormat)
                .Match(t => GetHeader2Bpp(TSoiHeaderType.SOIHT_SIMPLE_IMAGE, pixelFormat, width, height),
                    () => GetHeader(TSoiHeaderType.SOIHT_SIMPLE_IMAGE, pixelFormat, width, height));
        }

        /// <summary>
        /// The result is 12 fixed bytes followed by the palette table bytes, copied as they are.
        /// </summary>
        static MemoryStream GetHeader2Bpp(TSoiHeaderType soiType, TSoiColorFormat pixelFormat, int width, int height) {
            // no transparency
            ushort trashHold = 65535;
            ushort colorInfo = 1; 
            // don't use pre-defined color palette table
            ushort colorPalette = 1; 
            // bit  9 usePalette    If this flag is set, get the color palette from the SOI header else use the default
            // bit  8 useColorInfo
            // bit  2-0 ColorFormat Encoding format of the raw bitmap data
            ushort extAttributes = (ushort) ((1 << 10) | (colorPalette << 9) | (colorInfo << 8) | (ushort)pixelFormat);
                
            MemoryStream header = new MemoryStream();
            header.WriteShort((ushort) soiType);
            header.WriteShort((ushort) width);
            header.WriteShort((ushort) height);
            header.WriteShort(extAttributes);
            // optional parameters
            header.WriteShort(trashHold); // transparent color: 65535 for no dedicated transparency color
            header.Write(SOILoResBPP.colorPalettesG15.ToArray(), 0, SOILoResBPP.colorPalettesG15.Length());

            return header;
        }
        
        /// <summary>
        /// Returns Some(true) only for the 2 bpp format and None otherwise, so the caller can
        /// choose a branch with Match.
        /// </summary>
        static Option<bool> IsSOIIHT_2BPP(TSoiColorFormat pixelFormat) {
            return TSoiColorFormat.SOIIHT_2BPP == pixelFormat ? Some(true) : None;
        }

        /// <summary>
        /// The 8-byte base header plus the 16-bit transparent colour, 10 bytes in all.
        /// </summary>
        static MemoryStream GetTransparentHeader(TSoiColorFormat pixelFormat, int width, int height,
            ushort tranparentColor) {
            
            MemoryStream header = GetHeader(TSoiHeaderType.SOIHT_TRANSPARENT_IMAGE, pixelFormat,
                width, height);
            header.WriteShort(tranparentColor);//transparency_color
            return header;
        }

        /// <summary>
        /// The base header plus one orientation byte, 9 bytes. The cast keeps only the low byte of
        /// the int.
        /// </summary>
        static MemoryStream GetOrientHeader(TSoiColorFormat pixelFormat, int width, int height, int orientation) {
            MemoryStream header = GetHeader(TSoiHeaderType.SOIHT_SIMPLE_IMAGE_ORIENTATION, pixelFormat, width, height);
            header.WriteByte((byte) orientation);
            return header;
        }

        /// <summary>
        /// The base header, then the transparent colour, then the orientation byte, 11 bytes in
        /// all.
        /// </summary>
        static MemoryStream GetTransparentOrientHeader(TSoiColorFormat pixelFormat, int width, int height,
            ushort tranparentColor, int orientation) {
            MemoryStream header = GetHeader(TSoiHeaderType.SOIHT_TRANSPARENT_IMAGE_ORIENTATION,
                pixelFormat, width, height);
            header.WriteShort(tranparentColor); //transparency_color
            header.WriteByte((byte) orientation);
            return header;
        }

        /// <summary>
        /// A colour becomes its BGR565 value through SOI16.GetRGB565. The orientation goes through
        /// Codec.ConvertToSOIOrientation with Bind, so when that conversion yields None the header
        /// is written without orientation.
        /// </summary>
        internal static MemoryStream GetHeader(TSoiColorFormat pixelFormat, int width,
            int height, Option<SKColor> transparentColor, Option<DisplayOrientation> orientation) {
            
            return GetHeader(pixelFormat, width, height, 
                transparentColor.Map(SOI16.GetRGB565) /*optional transparency*/, 
                orientation.Bind(Codec.ConvertToSOIOrientation) /*optional orientation*/
            );
        }

        internal static MemoryStream GetHeader(TSoiColorFormat pixelFormat, int width,
            int height, Option<ushort> transparentColor, Option<int> orientation) {
            
            // Chooses one of four layouts from the two options: both, transparency only,
            // orientation only, or neither.
            return transparentColor
                .Match(t =>
                        orientation.Match(
                            o => GetTransparentOrientHeader(pixelFormat, width, height, t, o),
                            () => GetTransparentHeader(pixelFormat, width, height, t)),
                    () =>
                        orientation.Match(
                            o => GetOrientHeader(pixelFormat, width, height, o),
                            () => GetHeader(pixelFormat, width, height)));
        }
    }


    internal static class SOI16 {
        
        private const TSoiColorFormat pixelFormat = TSoiColorFormat.SOIIHT_16BPPBGR565;

        static bool Differ(ushort pixel, ushort otherPixel) => pixel != otherPixel;

        static bool ReachedMaxRepetitions(ushort repetitions) => UInt16.MaxValue <= repetitions;

        /// <summary>
        /// Runs shorter than 4 are written pixel by pixel. From 4 on, a three-short triple of
        /// indicator, count and colour is used instead.
        /// </summary>
        static bool BelowMinRepetitions(ushort curPixelRepititions) => curPixelRepititions < 4;
        static bool AboveMinRepetitions(ushort curPixelRepititions) => !BelowMinRepetitions(curPixelRepititions);

        /// <summary>
        /// Collects all pixels row by row as BGR565, then emits them through writeAction, one
        /// ushort per call. curPixelRepititions counts how often prevPixel has occurred so far. A
        /// run is flushed when the next pixel differs or the count reaches 65535.
        /// </summary>
        internal static void RleWrite(SKPixmap bitmap, Action<ushort> writeAction) {
            List<ushort> pixels = new List<ushort>();
            for (int y = 0; y < bitmap.Height; ++y)
                for (int x = 0; x < bitmap.Width; ++x)
                    pixels.Add(bitmap.GetPixelColor(x, y).GetRGB565());

            void writeShort(ushort number) {
                writeAction.Invoke(number);
            }

            void writeRepeatedPrevPixel(ushort repetitions, ushort prevPixel) {
                writeShort(Codec.SOI_16BIT_rleIndicator);
                writeShort(repetitions);
                writeShort(prevPixel);
            }

            void writeExplicitPrevPixels(ushort repetitions, ushort prevPixel) {
                // A literal pixel equal to the indicator would be read as the start of a run, so
                // it is written as a triple even when its run is short.
                if (prevPixel == Codec.SOI_16BIT_rleIndicator) {
                    writeRepeatedPrevPixel(repetitions, prevPixel);
                    return;
                }
                for (int r = 0; r < repetitions; ++r)
                    writeShort(prevPixel);
            }
            
            ushort curPixelRepititions = 0;
            ushort prevPixel = pixels.FirstOrDefault();
            foreach (ushort curPixel in pixels.Skip(1)) {
                curPixelRepititions++;
                // Trace for A A B B B B B C. At the first B the count of A is 2, so A A is written
                // literally. At C the count of B is 5, so the triple (indicator, 5, B) is written.
                // The final C is flushed after the loop.
                if (DifferentBelowMinRepetitions(curPixelRepititions, prevPixel, curPixel)) {
                    writeExplicitPrevPixels(curPixelRepititions, prevPixel);
                } else if (DifferentAboveMinRepetitions(curPixelRepititions, prevPixel, curPixel) || ReachedMaxRepetitions(curPixelRepititions)) {
                    writeRepeatedPrevPixel(curPixelRepititions, prevPixel);
                } else {
                    continue;
                }

                // After any flush the current pixel starts a new run. Its own occurrence is
                // counted on the next iteration, or by the increment after the loop.
                curPixelRepititions = 0;
                prevPixel = curPixel;
            }

            // The last run is always written as a triple, even when it is a single pixel.
            writeRepeatedPrevPixel(++curPixelRepititions, prevPixel);
        }

        static bool DifferentAboveMinRepetitions(ushort repetitions, ushort prevPixel, ushort nextPixel) {
            return Differ(prevPixel, nextPixel) && AboveMinRepetitions(repetitions);
        }
        
        static bool DifferentBelowMinRepetitions(ushort repetitions, ushort prevPixel, ushort nextPixel) {
            return Differ(prevPixel, nextPixel) && BelowMinRepetitions(repetitions);
        }

        /// <summary>
        /// Blue goes to bits 15–11, green to bits 10–5 and red to bits 4–0, matching the BGR565
        /// format. For example, pure red (255,0,0) gives 0x001F and pure blue gives 0xF800.
        /// </summary>
        internal static ushort GetRGB565(int red, int green, int blue) 
            => (ushort)(((blue & 0xF8) << 8) | ((green & 0xFC) << 3) | ((red & 0xF8) >> 3));
        
        internal static ushort GetRGB565(this SKColor color) 
            => GetRGB565(color.Red, color.Green, color.Blue);
        
        /// <summary>Calculates the length of the decoded bitmap including a header reserve.</summary>
        /// <param name="image">The image.</param>
        /// <returns>The decoded length in bytes.</returns>
        internal static long CalculateDecodedLength(SKImage image) => 256 + image.Width * image.Height * 2;
        
        /// <summary>
        /// Counts bytes by running the encoder with an action that adds 2 per ushort, so the result
        /// equals the length of the body SoiEncode writes. The result is always Some.
        /// </summary>
        internal static Option<long> CalculateEncodedContentLength(SKImage image) {
            long size = 0;
            RleWrite(image.ToRasterImage(true).PeekPixels(), number => size += 2);
            return size;
        }

        internal static Option<long> CalculateEncodedLength(SKImage image,
            Option<SKColor> transparentColor, Option<DisplayOrientation> orientation) {
            // The header size comes from Codec.GetHeaderSize for the same options, and the body
            // length is added to it.
            long headerSize = Codec.GetHeaderSize(transparentColor, orientation);
            return CalculateEncodedContentLength(image).Map(x => headerSize + x);
        }

        /// <summary>
        /// Seeks to the start first, so the caller's stream position does not matter. Every short
        /// after the header is treated as body, so the stream must hold only this one image.
        /// </summary>
        internal static SKImage Decode(MemoryStream inputStream) {
            
            ushort ReadShort() {
                byte[] shortBytes = new byte[2];
                inputStream.Read(shortBytes, 0, 2);
                return BitConverter.ToUInt16(shortBytes, 0);
            }
            
            SKImageInfo info;
            SKCanvas canvas;
            void Draw(int xpwy, SKColor color) {
                // Maps a linear index back to row-major coordinates, as RleWrite laid them out.
                // For example, with width 10, index 23 becomes (3, 2).
                SKPoint point = new (xpwy % info.Width, xpwy / info.Width);
                SKPaint paint = new () { Color = color, };
                canvas.DrawPoint(point, paint);
            }


            inputStream.Seek(0, SeekOrigin.Begin);
         
            ushort soiType = ReadShort();
            ushort width = ReadShort();
            ushort height = ReadShort();
            // The colour format field is read and ignored, and the body is always treated as
            // 16-bit pixels.
            ReadShort();
            // Header types 2, 4 and 5 are followed by 2, 1 and 3 optional bytes, which are
            // skipped. Any other type has no optional bytes.
            if (2 == soiType)
                ReadShort();
            else if (4 == soiType)
                inputStream.ReadByte();
            else if (5 == soiType) {
                ReadShort();
                inputStream.ReadByte();
            }

            info = new SKImageInfo(width, height);
            SKSurface surf = SKSurface.Create(info);
            canvas = surf.Canvas;

            int curPixel = 0;
            // Each short is either a literal pixel or the indicator. After the indicator, the next
            // two shorts are the count and the colour.
            while (inputStream.Position  < inputStream.Length) {

                ushort read = ReadShort();
                if (read == Codec.SOI_16BIT_rleIndicator) {
                    ushort repetitions = ReadShort();
                    SKColor color = Codec.GetSKColorFromRGB565(ReadShort());

                    for (int i = 0; i < repetitions; ++i) {
                        Draw(curPixel++, color);
                    }
                } else {
                    SKColor color = Codec.GetSKColorFromRGB565(read);
                    
                    Draw(curPixel++, color);
                }
            }

            SKImage image = surf.Snapshot();
            return image;
        }

        /// <summary>
        /// Appends the body at the stream's current position, so when called after the header it
        /// follows the header directly.
        /// </summary>
        internal static void SoiEncode(MemoryStream stream, SKImage image) {
            void writeShort(ushort number) {
                stream.Write(BitConverter.GetBytes(number), 0, 2);
            }
            RleWrite(image.ToRasterImage(true).PeekPixels(), writeShort);
        }

        /// <summary>
        /// The returned stream is positioned at its end, so a reader must seek to the start first,
        /// as Decode does.
        /// </summary>
        internal static MemoryStream SoiEncode(SKImage image, Option<SKColor> transparentColor,
            Option<DisplayOrientation> orientation) {
            
            int width = image.Width;
            int height = image.Height;
            
            MemoryStream soiStream = GetSoiHeaders.GetHeader(TSoiColorFormat.SOIIHT_16BPPBGR565, width, height,
                transparentColor, orientation);
            
            SoiEncode(soiStream, image);
            return soiStream;
        }
    }
}
