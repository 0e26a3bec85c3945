/*
 * Marks an image as a demo by drawing red "demo version" text at its top-left corner, with the
 * font shrunk until the text fits the upper quarter of the image.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using NLog;
using Sig.CryptoLibrary;

namespace Sig.Driver.Helper
{
    internal static class DemoStamper
    {
        private const string demoText = "demo version";
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private static Font FittingFontSize(Graphics g, Font font, SizeF maxSize)
        {
            // Recursion stops at this size even if the text still does not fit, so on very small
            // images the text can extend past the quarter.
            const int thisSizeIsGoodForReadingOnTablets = 6;
            if (font.Size <= thisSizeIsGoodForReadingOnTablets)
            {
                return font;
            }
            var textSize = g.MeasureString(demoText, font);
            if (textSize.Width <= maxSize.Width && textSize.Height <= maxSize.Height)
            {
                return font;
            }
            // Each step shrinks the font by one unit; e.g. a 100-pixel-high image starts at size
            // 25 and goes down until the measured text fits within the image width and 25 pixels
            // of height.
            var resizedFont = new Font(font.FontFamily, font.Size - 1, font.Style, font.Unit);
            return FittingFontSize(g, resizedFont, maxSize);
        }

        private static SizeF GetUpperQuarter(int width, int height)
        {
            return new SizeF(width, height / 4);
        }

        /// <summary>
        /// Renders "demo version" text in the upper quarter on the the sign image.
        /// </summary>
        /// <param name="signImage"></param>
        internal static void Stamp(Bitmap signImage)
        {
            var point = new Point(0, 0);
            var red = Brushes.Red;
            try
            {
                using (Graphics g = Graphics.FromImage(signImage))
                {
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                    var font = new Font(FontFamily.GenericSansSerif, signImage.Height / 4f, FontStyle.Regular);
                    font = FittingFontSize(g, font, GetUpperQuarter(signImage.Width, signImage.Height));
                    g.DrawString(demoText, font, red, point);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Logs the failure and rethrows, so callers still see the exception.
                throw e;
            }
        }

    }

}
