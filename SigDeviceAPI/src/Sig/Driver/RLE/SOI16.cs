/*
 * Converts between 32-bit bitmaps and a stream of 16-bit RGB565 values in which long runs are
 * packed as an indicator, a count and a colour. ApplyPixelAction walks the locked pixels once and
 * hands every output short to a callback, so CalculateEncodedContentLength can size the output by
 * counting shorts without storing them. Decode reads a small header of shorts, makes a bitmap of
 * the stated size and expands literal colours and run triples back into ARGB pixels. Both paths
 * rely on the indicator value and colour helpers inherited from Codec.
 */
using Sig.DeviceAPI;
using System;
using System.Diagnostics.Contracts;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml.Serialization;
using static System.BitConverter;

namespace Sig.Driver.RLE
{
    /// <summary>
    /// This class holds shared code for RLE Encoding and Decoding
    /// </summary>
    abstract class SOI16 : Codec
    {
        protected SOI16()
        { }

        /// <summary>
        /// Reserves 256 bytes plus 2 bytes per pixel, the size of a fully literal RGB565 stream; a
        /// 10x10 bitmap gives 256 + 200 = 456.
        /// </summary>
        internal override long CalculateDecodedLength(Bitmap bitmap)
            => 256 + 2*(bitmap.Width*bitmap.Height)
            ;

        private static bool Differ(ushort pixel, ushort otherPixel)
            => !(pixel==otherPixel);
        
        /// <summary>
        /// 65535 is the largest ushort, so a run is cut off before the counter could wrap, and the
        /// count always fits in its one short.
        /// </summary>
        private static bool ReachedMaxRepetitions(ushort repetitions)
            => 65535 <= repetitions;

        /// <summary>
        /// A run triple costs three shorts, so runs of one to three pixels are written literally at
        /// no greater cost.
        /// </summary>
        private static bool BelowMinRepetitions
            (ushort curPixelRepititions)
            => curPixelRepititions < 4;

        private static bool AboveMinRepetitions
            (ushort curPixelRepititions)
            => !BelowMinRepetitions(curPixelRepititions);

        private static bool DifferentAboveMinRepetitions
            (ushort repetitions, ushort prevPixel, ushort nextPixel)
            => Differ(prevPixel, nextPixel) 
            && AboveMinRepetitions(repetitions);

        private static bool DifferentBelowMinRepetitions
            (ushort repetitions, ushort prevPixel, ushort nextPixel)
            => Differ(prevPixel, nextPixel)
            && BelowMinRepetitions(repetitions);

        /// <summary>
        /// Reads the first three bytes of a 32-bit pixel and passes them to GetRGB565 with the
        /// third byte first; the fourth byte is ignored.
        /// </summary>
        private static unsafe ushort GetRGB565PixelFromRGBA(
            byte* octets)
        {
            var a = *octets;
            var b = *(octets + 1);
            var c = *(octets + 2);
            return GetRGB565(c, b, a);
        }

        /// <summary>
        /// repetitions counts how many pixels of prevPixel come before nextPixel. For A A B, the B
        /// at index 2 sees repetitions 2, below the minimum, so A A is written literally; for five
        /// A then B, the B sees 5 and one triple (indicator, 5, A) is written. The pointer moves 4
        /// bytes per pixel in one flat pass over width times height pixels.
        /// </summary>
        protected static unsafe void ApplyPixelAction(
            BitmapData bitmapData, Action<UInt16> writeAction)
        {
            void writeShort(UInt16 number) 
                => writeAction((UInt16)number);
            void writeRepeatedPrevPixel(UInt16 repetitions, UInt16 prevPixel)
            {
                writeShort((UInt16)SOI_16BIT_rleIndicator);
                writeShort((UInt16)repetitions);
                writeShort((UInt16)prevPixel);
            }
            void writeExplicitPrevPixels(UInt16 repetitions, UInt16 prevPixel)
            {
                for (var i = 0; i < repetitions; i++)
                    writeShort((UInt16)(prevPixel));
            }

            // Create pointer to the first pixel 
            IntPtr ptr1 = bitmapData.Scan0;

            // Retrieve the image data 
            Int32 bytes = bitmapData.Width * bitmapData.Height;
            Byte* ptr1p = (Byte*)ptr1.ToPointer();

            // The first pixel seeds the run, which is why the loop starts at index 1.
            ushort nextPixel = GetRGB565PixelFromRGBA(ptr1p);

            ushort repetitions = 0;
            ushort prevPixel = nextPixel;

            // iterate remaining
            for (int i = 1; i < bytes; i++)
            {
                // move to the next rgba
                ptr1p += 4;
                // get the next Pixel
                nextPixel = GetRGB565PixelFromRGBA(ptr1p);
                repetitions++;

                if (DifferentBelowMinRepetitions(
                    repetitions, prevPixel, nextPixel))

                    writeExplicitPrevPixels(repetitions, prevPixel);

                else if (DifferentAboveMinRepetitions(
                    repetitions, prevPixel, nextPixel) 
                    || ReachedMaxRepetitions(repetitions))

                    writeRepeatedPrevPixel(repetitions, prevPixel);
                else continue;


                // After any write the run restarts at the new pixel; on a cut at 65535 the same
                // colour simply begins a fresh run.
                repetitions = 0;
                prevPixel = nextPixel;
            }
            // write last byte as RLE line
            // if we had a byte with at least one 
            // more repetition, we already wrote it
            repetitions++;
            // The trailing run always goes out as a triple, even for one pixel, so a single-pixel
            // bitmap encodes as indicator, 1, colour.
            writeRepeatedPrevPixel(repetitions, prevPixel);
        }
        internal override long CalculateEncodedContentLength(Bitmap bitmap)
        {
            // -1 signals that only 32-bit ARGB formats can be measured, since the encoder steps 4
            // bytes per pixel.
            if (bitmap.PixelFormat != PixelFormat.Format32bppArgb
             && bitmap.PixelFormat != PixelFormat.Format32bppPArgb)
                return -1;


            long size = 0;

            BitmapData bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly,
                bitmap.PixelFormat);
            // Each short the encoder would emit adds 2 bytes, so the result is the pixel stream
            // length without any header.
            void measureShort(UInt16 number)
            {
                size += 2;
            }
            ApplyPixelAction(bitmapData, measureShort);
            // Unlocks only after the whole pass, because ApplyPixelAction reads through Scan0
            // until it returns.
            bitmap.UnlockBits(bitmapData);
            return size;
        }

        internal override unsafe Bitmap Decode(MemoryStream inputStream)
        {
            // The fresh array stays zero where Read returns fewer than 2 bytes, so a truncated
            // stream yields zero bytes for the missing part.
            UInt16 ReadShort()
            {
                byte[] bytes = new byte[2];
                inputStream.Read(bytes, 0, 2);
                return BitConverter.ToUInt16(bytes, 0);
            }

            inputStream.Seek(0, SeekOrigin.Begin);

            var type = ReadShort();             //  type
            var width = ReadShort();            //  width
            var height = ReadShort();           //  height
            var mode = ReadShort();             //  mode
            // Type 2 carries an extra short and type 4 an extra single byte before the pixel data;
            // other types go straight to pixels.
            if (type == 2)
                ReadShort();                    //  transparency colour
            else if (type == 4)
                inputStream.ReadByte();         //  orientation

            Bitmap bitmap = new Bitmap(
                width, 
                height);

            BitmapData bitmapData = bitmap.LockBits(
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                ImageLockMode.ReadOnly, bitmap.PixelFormat);


            // Retrieve the image data 
            int* parray32 = (int*)bitmapData.Scan0.ToPointer();
            // parray32end marks the last pixel; the pointer stops there, so surplus decoded pixels
            // overwrite the last one instead of running past the buffer.
            int* parray32end = parray32
                + (bitmapData.Width * bitmapData.Height) - 1;
            // each pixel is 4 bytes (rbga)


            while (inputStream.Position < inputStream.Length)
            {
                var colortest = ReadShort();        //  get runlength or color
                // A short equal to the indicator starts a triple, count first and then colour; any
                // other value is one literal colour.
                if (colortest == SOI_16BIT_rleIndicator)             // Is RLE-Header
                {
                    // get length of repetitions
                    var colorRepCount = ReadShort();        //  count
                    // convert rgba-32bit-bytes to ARGB-integer
                    var c = GetARGBFromRGB565AsInt(ReadShort());

                    // A count of zero writes nothing and leaves the pointer where it was.
                    for (var n = 0; n < colorRepCount; n++)
                    {
                        // write current color to result
                        *parray32 = c;
                        // advance pointer
                        if (parray32 < parray32end)
                            parray32++;
                    }
                }
                else
                {
                    // convert rgba-32bit-bytes to ARGB-integer
                    var c = GetARGBFromRGB565AsInt(colortest);
                    // write current color to result
                    *parray32 = c;
                    // advance pointer
                    if (parray32 < parray32end)
                        parray32++;
                }
            }
            bitmap.UnlockBits(bitmapData);

            return bitmap;
        }
    }
}
