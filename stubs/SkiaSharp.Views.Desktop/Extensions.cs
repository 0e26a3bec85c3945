// Stand-in for the four conversions of the package SkiaSharp.Views.Desktop.Common that 005 calls
// (the package is not served here): Bitmap <-> SKImage and Color <-> SKColor, as extension methods of
// the package's class SkiaSharp.Views.Desktop.Extensions. Compiled into 005 (SigDeviceAPI.csproj).
using System.Drawing;
using System.Drawing.Imaging;

namespace SkiaSharp.Views.Desktop
{
    internal static class Extensions
    {
        public static SKImage ToSKImage(this Bitmap bitmap)
        {
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            var data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                var info = new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
                return SKImage.FromPixelCopy(info, data.Scan0, data.Stride);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
        }

        public static Bitmap ToBitmap(this SKImage image)
        {
            var bitmap = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            var data = bitmap.LockBits(new Rectangle(0, 0, image.Width, image.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            try
            {
                var info = new SKImageInfo(image.Width, image.Height, SKColorType.Bgra8888, SKAlphaType.Unpremul);
                image.ReadPixels(info, data.Scan0, data.Stride, 0, 0);
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        public static SKColor ToSKColor(this Color color) => new SKColor(color.R, color.G, color.B, color.A);

        public static Color ToDrawingColor(this SKColor color) => Color.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
    }
}
