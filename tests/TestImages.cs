using System.IO;
using SkiaSharp;

namespace Sig.Tests
{
    /// <summary>
    /// The image files and counts that several tests use.
    /// </summary>
    internal static class TestImages
    {
        /// <summary>
        /// A new PNG file: the background colour with a dark pink rectangle and a teal circle.
        /// </summary>
        internal static string Png(SKColor background, int width = 200, int height = 100)
        {
            var path = Path.GetTempFileName() + ".png";
            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(background);
                canvas.DrawRect(width / 4, height / 4, width / 3, height / 5, new SKPaint { Color = new SKColor(200, 40, 90) });
                canvas.DrawCircle(width * 2 / 3, height / 2, height / 5, new SKPaint { Color = SKColors.Teal, IsAntialias = true });
            }
            File.WriteAllBytes(path, SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100).ToArray());
            return path;
        }

        /// <summary>
        /// The red pixels of the demo stamp in the image's first rows.
        /// </summary>
        internal static int RedPixels(SKBitmap image, int rows)
        {
            var red = 0;
            for (var y = 0; y < rows; y++)
                for (var x = 0; x < image.Width; x++)
                    if (image.GetPixel(x, y) is var c && 200 < c.Red && c.Green < 90 && c.Blue < 90) red++;
            return red;
        }
    }
}
