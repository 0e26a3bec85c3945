/*
 * Static System.Drawing helpers that scale images, composite them onto a plain colour or onto
 * another bitmap at an aligned position, recolour pixels in place and normalise the pixel format.
 * Most return a newly allocated bitmap that the caller must dispose. RepaintAlphaBitmap changes
 * its argument in place, and ToFormat32bpp hands back its argument unchanged when it is already
 * 32-bit ARGB.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;

namespace Sig.Driver.Helper
{
    internal static class BitmapHelper
    {
        internal static Bitmap Resize(Bitmap bitmap, int width, int height)
        {
            return new Bitmap(bitmap, width, height);
        }

        internal static Bitmap ResizeHQ(Bitmap bitmap, int width, int height)
        {
            var destRect = new Rectangle(0, 0, width, height);

            var result = new Bitmap(width, height);
            result.SetResolution(bitmap.HorizontalResolution, bitmap.VerticalResolution);

            using (var g = Graphics.FromImage(result))
            {
                // SourceCopy writes source pixels, alpha included, instead of blending them onto
                // the blank result.
                g.CompositingMode = CompositingMode.SourceCopy;
                g.CompositingQuality = CompositingQuality.HighQuality;
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;

                using (var wrapMode = new ImageAttributes())
                {
                    // Mirroring the image at its edges keeps the bicubic filter from sampling
                    // transparent pixels outside the source, which would otherwise fade the
                    // border.
                    wrapMode.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(bitmap, destRect, 0, 0, bitmap.Width, bitmap.Height, GraphicsUnit.Pixel, wrapMode);
                    return result;
                }
            }
        }

        internal static Bitmap ResizeKeepingAspectRatio(Bitmap bitmap, int newWidth, int newHeight)
        {
            int originalWidth = bitmap.Width;
            int originalHeight = bitmap.Height;

            // Scales by the smaller of the two ratios so the result fits inside the requested box;
            // e.g. 400x200 into 100x100 gives ratios 0.5 and 0.25, so 0.25 is used and the result
            // is 100x50, truncated by the int casts.
            float percentWidth = (float)newHeight / (float)originalHeight;
            float percentHeight = (float)newWidth / (float)originalWidth;
            var percentResize = Math.Min(percentWidth, percentHeight);

            int width = (int)(percentResize * originalWidth);
            int height = (int)(percentResize * originalHeight);

            return Resize(bitmap, width, height);
        }

        /// <summary>
        /// Render the signature on a uniform background color.  All pixels that aren't signature ink will have that color.
        /// </summary>
        /// <param name="foreground"></param>
        /// <param name="backgroundColor"></param>
        internal static Bitmap BlendWithUniformColor(Bitmap foreground, Color backgroundColor)
        {
            int width = foreground.Width;
            int height = foreground.Height;

            var background = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(background))
            {
                // Foreground pixels are alpha-blended over the cleared colour, so transparent
                // areas take backgroundColor and partly transparent ink is mixed with it.
                g.Clear(backgroundColor);
                g.DrawImage(foreground, new Rectangle(0, 0, width, height));
                return background;
            }
        }

        internal static Bitmap EmbedAligned(Bitmap background, Bitmap foreground, DeviceAPI.Alignments alignment)
        {
            // Starts centred using integer division; e.g. a 300x100 background and a 100x50
            // foreground give (100,25).
            var location = new Point(background.Width / 2 - foreground.Width / 2,
                        background.Height / 2 - foreground.Height / 2);
            var TopLeftCorner = new Rectangle(location, new Size(foreground.Width, foreground.Height));

            // Flags are applied in this order, so with both Left and Right set Left wins, and with
            // both Top and Bottom set Top wins; Right plus Top moves the example to (200,0).
            if ((alignment & DeviceAPI.Alignments.Right) != 0) TopLeftCorner.Location = new Point(background.Width - TopLeftCorner.Width, TopLeftCorner.Location.Y);
            if ((alignment & DeviceAPI.Alignments.Left) != 0) TopLeftCorner.Location = new Point(0, TopLeftCorner.Location.Y);
            if ((alignment & DeviceAPI.Alignments.Bottom) != 0) TopLeftCorner.Location = new Point(TopLeftCorner.Location.X, background.Height - TopLeftCorner.Height);
            if ((alignment & DeviceAPI.Alignments.Top) != 0) TopLeftCorner.Location = new Point(TopLeftCorner.Location.X, 0);



            var result = new Bitmap(background);
            var bitmap = Graphics.FromImage(result);
            try
            {
                bitmap.DrawImage(foreground, TopLeftCorner);
                return result;
            }
            finally
            {
                bitmap?.Dispose();
            }
        }

        /// <summary>
        /// Repaint bitmap.  Replace oldColor with newColor on all pixels in bitmap.
        /// </summary>
        /// <param name="bitmap"></param>
        /// <param name="oldColor"></param>
        /// <param name="newColor"></param>
        internal static void RepaintAlphaBitmap(Bitmap bitmap, Color oldColor, Color newColor)
        {
            PixelFormat pixelFormat = bitmap.PixelFormat;

            if (pixelFormat != PixelFormat.Format32bppArgb && pixelFormat != PixelFormat.Format32bppPArgb)
            {
                throw new System.ArgumentOutOfRangeException("PixelFormat.Format32bppPArgb or Format32bppArgb only please.");
            }

            var rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadWrite, pixelFormat);
            var scan0 = bitmapData.Scan0;
            // Number of 32-bit words in the locked area; at 32 bits per pixel each word is one
            // pixel, e.g. a 10-pixel-wide image has a 40-byte stride, giving 10 words per row.
            var blocks = Math.Abs(bitmapData.Stride) * bitmap.Height / 4;
            var array = new int[blocks];

            Marshal.Copy(scan0, array, 0, blocks);

            for (int index = 0; index < array.Length; ++index)
            {
                var oldPixel = Color.FromArgb(array[index]);

                // A matched pixel takes the new colour but keeps its own alpha, so partly
                // transparent ink keeps its transparency.
                if (oldColor.R == oldPixel.R && oldColor.G == oldPixel.G && oldColor.B == oldPixel.B) // ignore the alpha channel
                {
                    array[index] = Color.FromArgb(oldPixel.A, newColor).ToArgb();
                }
            }

            // The edited words must be copied back before UnlockBits, or the changes never reach
            // the bitmap.
            Marshal.Copy(array, 0, scan0, blocks);
            bitmap.UnlockBits(bitmapData);
        }

        internal static Bitmap ToFormat32bpp(Bitmap bitmap)
        {
            if (PixelFormat.Format32bppArgb == bitmap.PixelFormat || PixelFormat.Format32bppPArgb == bitmap.PixelFormat)
            {
                return bitmap;
            }
            // Other formats are redrawn onto a new premultiplied 32-bit bitmap of the same size;
            // the original is left for the caller to dispose.
            var result = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppPArgb);
            using (var g = Graphics.FromImage(result))
            {
                g.DrawImage(bitmap, new Rectangle(0, 0, result.Width, result.Height));
            }
            return result;
        }
    }
}
