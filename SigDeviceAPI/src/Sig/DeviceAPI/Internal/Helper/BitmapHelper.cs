/*
 * Resizes, composes, recolors and converts System.Drawing bitmaps for the device API. The two
 * resize helpers return the input instance itself when a target dimension is below 1, so a caller
 * may get back its own bitmap rather than a new one. BlendWithUniformColor, EmbedAligned and
 * ToFormat32Bpp draw through a Graphics onto a newly created bitmap, while RepaintAlphaBitmap
 * rewrites the pixels of the bitmap it is given through LockBits. BwRender thresholds an image to
 * one bit per pixel and packs it into a byte buffer in vertical 8-row bands.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing.Imaging;
using LanguageExt;
using System.Drawing;

namespace Sig.DeviceAPI.Internal.Helper
{
    internal static class BitmapHelper
    {
        /// <summary>
        /// Scales to exactly width×height, ignoring aspect ratio; any dimension below 1 leaves the
        /// bitmap untouched and returns the same instance.
        /// </summary>
        internal static Bitmap Resize(this Bitmap bitmap, int width, int height)
        {
            if (width >= 1 && height >= 1)
            {
                return new Bitmap(bitmap, width, height);
            }
            else
            {
                return bitmap;
            }
        }

        internal static Bitmap ResizeKeepingAspectRatio(this Bitmap bitmap, int newWidth, int newHeight)
        {
            // Scales both sides by the smaller ratio so the result fits inside g×h, e.g. 400×200
            // into 100×100 gives ratios 0.25 and 0.5, so 100×50; the int casts truncate, and a
            // side that truncates to 0 makes Resize hand back f at its original size.
            Bitmap ResizeKARToGoodNewSize(Bitmap f, int g, int h)
            {
                int originalWidth = f.Width;
                int originalHeight = f.Height;

                float percentWidth = (float)g / (float)originalWidth;
                float percentHeight = (float)h / (float)originalHeight;

                float percent = Math.Min(percentHeight, percentWidth);

                int betterBitmapWidth = (int)(percent * originalWidth);
                int betterBitmapHeight = (int)(percent * originalHeight);

                return f.Resize(betterBitmapWidth, betterBitmapHeight);
            }

            if (newWidth >= 1 && newHeight >= 1)
            {
                return ResizeKARToGoodNewSize(bitmap, newWidth, newHeight);
            }
            else
            {
                return bitmap;
            }
        }

        /// <summary>
        /// Fills a new premultiplied 32bpp canvas with the background color first, then draws the
        /// foreground on top, so transparent foreground areas take on backgroundColor.
        /// </summary>
        internal static Bitmap BlendWithUniformColor(Bitmap foreground, Color backgroundColor)
        {
            int width = foreground.Width, height = foreground.Height;

            var blendedImage = new Bitmap(width, height, PixelFormat.Format32bppPArgb);

            using (var gr = Graphics.FromImage(blendedImage))
            {
                gr.Clear(backgroundColor);
                gr.DrawImage(foreground, new Rectangle(0, 0, width, height));
                // Returning inside the using disposes only the Graphics; blendedImage stays valid
                // and belongs to the caller.
                return blendedImage;
            }
        }

        /// <summary>
        /// Starts from the centered position and lets each alignment flag override one axis; Left
        /// is applied after Right and Top after Bottom, so those win when both are set. Example:
        /// background 100×50, foreground 20×10 gives (40,20); Right moves it to (80,20), Bottom to
        /// y 40.
        /// </summary>
        internal static Bitmap EmbedAligned(this Bitmap background, Bitmap foreground, Alignments alignment)
        {
            Rectangle location = new Rectangle(0, 0, foreground.Width, foreground.Height)
            {
                Location = new Point(background.Width / 2 - foreground.Width / 2, background.Height / 2 - foreground.Height / 2)
            };

            if ((alignment & Alignments.Right) != 0) location.Location = new Point(background.Width - location.Width, location.Location.Y);
            if ((alignment & Alignments.Left) != 0) location.Location = new Point(0, location.Location.Y);
            if ((alignment & Alignments.Bottom) != 0) location.Location = new Point(location.Location.X, background.Height - location.Height);
            if ((alignment & Alignments.Top) != 0) location.Location = new Point(location.Location.X, 0);

            // Draws onto a copy so the background bitmap passed in is not changed.
            var b = new Bitmap(background);

            using (Graphics g = Graphics.FromImage(b))
            {
                g.DrawImage(foreground, location);
                return b;
            }
        }

        /// <summary>
        /// Changes pixels in place: any pixel whose R, G and B equal oldColor's (alpha not
        /// compared) gets newColor's RGB while keeping its own alpha; throws for anything but 32bpp
        /// ARGB or PARGB.
        /// </summary>
        internal static void RepaintAlphaBitmap(Bitmap bitmap, Color oldColor, Color newColor)
        {
            PixelFormat fmt = bitmap.PixelFormat;

            if (PixelFormat.Format32bppPArgb != fmt && PixelFormat.Format32bppArgb != fmt)
            {
                throw new ArgumentOutOfRangeException("PixelFormat.Format32bppPArgb or Format32bppArgb only please.");
            }

            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            // Lock the bitmap's bits.  
            BitmapData bitmapData = bitmap.LockBits(rect,
                                                    ImageLockMode.ReadWrite,
                                                    fmt);

            // Get the address of the first line.
            IntPtr ptr = bitmapData.Scan0;

            // Declare an array to hold the bytes of the bitmap.
            int bytes = Math.Abs(bitmapData.Stride) * bitmap.Height / 4;
            // Each 32bpp pixel is one int, so the stride in bytes times the height divided by 4
            // gives the int count, despite the variable name.
            int[] pixelell = new int[bytes];

            // Copy the RGB values into the array.
            Marshal.Copy(ptr, pixelell, 0, bytes);

            for (int k = 0; k < pixelell.Length; k++)
            {
                var currPixel = Color.FromArgb(pixelell[k]);
                if (oldColor.R == currPixel.R && oldColor.G == currPixel.G && oldColor.B == currPixel.B)
                {
                    // FromArgb(alpha, color) keeps the pixel's original alpha and takes only RGB
                    // from newColor.
                    pixelell[k] = Color.FromArgb(currPixel.A, newColor).ToArgb();
                }
            }

            // Copy the RGB values back to the bitmap
            Marshal.Copy(pixelell, 0, ptr, bytes);

            // Unlock the bits.
            bitmap.UnlockBits(bitmapData);
        }

        /// <summary>
        /// Returns the same instance if it is already 32bpp ARGB or PARGB; otherwise redraws it
        /// onto a new premultiplied 32bpp bitmap of the same size.
        /// </summary>
        internal static Bitmap ToFormat32Bpp(this Bitmap bitmap)
        {
            if (PixelFormat.Format32bppArgb != bitmap.PixelFormat && PixelFormat.Format32bppPArgb != bitmap.PixelFormat)
            {
                Bitmap newBitmap = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppPArgb);
                using (Graphics g = Graphics.FromImage(newBitmap))
                {
                    g.DrawImage(bitmap, new Rectangle(0, 0, newBitmap.Width, newBitmap.Height));
                    return newBitmap;
                }
            }

            return (bitmap);
        }

        internal static byte[] BwRender(this Bitmap bitmap)
        {
            byte[] ReorderedBitmapData(Bitmap m)
            {
                int s, a, f, e, t, d, o;
                // Integer division drops any rows past the last full band, e.g. height 100 gives
                // 12 bands covering 96 rows.
                s = m.Height / 8;
                a = m.Width;
                // The buffer holds 320 bytes per 8-row band, while f advances by the image width
                // per band; for a 320-wide, 160-high image that is 20 bands and 6400 bytes, with
                // byte index band×320 + column.
                byte[] r = new byte[320 * s];
                for (f = 0, e = 0; s > 0; s--)
                {
                    for (t = 0; t < a; t++)
                    {
                        byte i = 0;
                        for (d = e; d < e + 8; d++)
                        {
                            Color c = m.GetPixel(t, d);
                            o = 0;
                            // After the 1bpp clone pixels are black or white, so any nonzero red
                            // marks a white pixel.
                            if (c.R > 0)
                            {
                                // The band's top row lands in bit 0 and its bottom row in bit 7.
                                o = 1 << (d - e);
                            }
                            i |= (byte)o;
                        }
                        r[f] = (byte)~i; // bit invertieren, damit schwarz Schwarz wird
                        f++;
                    }
                    e += 8;
                }
                return (r);
            }

            Rectangle n = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // Cloning to Format1bppIndexed reduces the image to two colors before GetPixel reads
            // it.
            return ReorderedBitmapData(bitmap.Clone(n, PixelFormat.Format1bppIndexed));
        }

    }
}
