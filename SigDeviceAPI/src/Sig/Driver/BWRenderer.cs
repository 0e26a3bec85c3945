/*
 * Converts a bitmap to one bit per pixel and repacks it into column-oriented bytes for the
 * display, where each byte holds eight vertically stacked pixels of one column. Bands of eight
 * rows follow one another, each band being one byte per column. The constructor does the whole
 * conversion once, and the result is read through ReorderedBytes.
 */
using System.Drawing.Imaging;
using System.Drawing;

namespace Sig.Driver
{
    internal class BWRenderer
    {
        // This is the payload for the DisplayImage calls.
        // It's 320 (width) * 240/8 (rows per line) bytes long.
        public byte[] ReorderedBytes { get; private set; }

        public BWRenderer(Bitmap bitmap)
        {
            var cloneRectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var formatCorrectedBitmap = bitmap.Clone(cloneRectangle, PixelFormat.Format1bppIndexed);
            ReorderedBytes = ReorderedBitmapData(formatCorrectedBitmap);
        }

        private static byte[] ReorderedBitmapData(Bitmap bitmap)
        {    
            // Only full eight-row bands are packed: a height of 240 gives 30 bands, and a height
            // of 243 also gives 30, dropping the last three rows.
            int lockedRows = bitmap.Height/8;
            int lineLength = bitmap.Width;
            // Each band takes 320 bytes, so a 320x240 image yields 30 * 320 = 9600 bytes.
            var orderedBytes = new byte[320 * lockedRows];

            var i = 0;
            var j = 0;

            while (lockedRows > 0)
            {
                // read 1 byte consists of 8 dots
                // this loop read 320 bytes
                for (int l = 0; l < lineLength; l++)
                {
                    byte b8 = 0;
                    // this loop read 8 bytes
                    for (int k = j; k < j + 8; k++)
                    {
                        var pxColor = bitmap.GetPixel(l, k);
                        byte b = 0;

                        if (pxColor.R > 0)
                        {
                            // The pixel at offset k - j inside the band sets bit k - j, so the
                            // band's top row lands in the least significant bit.
                            b = (byte)(1 <<  (k - j));
                        }
                        b8 |= b;
                    }
                    // Inverted so that pixels with R == 0 become 1 bits: an all-lit column gives
                    // 0xFF before inversion and 0x00 stored.
                    orderedBytes[i] = (byte)~b8;
                    ++i;
                }
                --lockedRows;
                j += 8;
            }
            return orderedBytes;
        }
    }
}
