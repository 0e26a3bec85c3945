/*
 * Encodes a drawn image with SOI16.SoiEncode under each combination of optional transparent colour
 * and display orientation, then decodes it back. The round trip must keep the size and every pixel
 * at RGB565 precision.
 */
using LanguageExt;
using Sig.DeviceAPI;
using Sig.DeviceAPI.Internal.RLE;
using SkiaSharp;
using Xunit;
using static LanguageExt.Prelude;

namespace Sig.Tests.Internal
{
    public class ImageTests
    {
        /// <summary>
        /// A test picture that has a background, a diagonal blue line of width 5 and an orange
        /// rectangle, so both edges and flat fills are encoded.
        /// </summary>
        private static SKImage Drawn(int width, int height, SKColor background)
        {
            using var surface = SKSurface.Create(new SKImageInfo(width, height));
            surface.Canvas.Clear(background);
            using var paint = new SKPaint { Color = SKColors.Blue, StrokeWidth = 5 };
            surface.Canvas.DrawLine(10, height - 10, width - 10, 20, paint);
            paint.Color = SKColors.Orange;
            surface.Canvas.DrawRect(20, 20, width / 3, height / 3, paint);
            return surface.Snapshot();
        }

        [Fact]
        public void Soi_encoding_decodes_to_the_drawn_image_with_every_header_kind()
        {
            var image = Drawn(120, 70, SKColors.White);
            var source = SKBitmap.FromImage(image);
            // Four headers: neither field, only a transparent colour, only an orientation, and
            // both.
            var headers = new (Option<SKColor>, Option<DisplayOrientation>)[]
            {
                (None, None), (SKColors.White, None), (None, DisplayOrientation.DEG_90), (SKColors.White, DisplayOrientation.DEG_270),
            };
            foreach (var (transparent, orientation) in headers)
            {
                var decoded = SKBitmap.FromImage(SOI16.Decode(SOI16.SoiEncode(image, transparent, orientation)));
                // Even with a 90 or 270 degree orientation, the decoded image keeps the 120x70
                // size.
                Assert.Equal((120, 70), (decoded.Width, decoded.Height));
                for (int y = 0; y < 70; y++)
                    for (int x = 0; x < 120; x++)
                        Assert.Equal(source.GetPixel(x, y).GetRGB565(), decoded.GetPixel(x, y).GetRGB565());
            }
        }
    }
}
