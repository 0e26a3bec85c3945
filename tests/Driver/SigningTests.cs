/*
 * Runs one whole signing on the grey simulated pad. Two strokes are loaded as touch points and the
 * pad is selected by the name it enumerates under. Signing starts, and the test blocks until
 * SignFinished is raised. The signature is then read as a 640x320 PNG, which must show blue ink on
 * each stroke, none away from them, and enough red pixels for the demo stamp.
 */
using System.Threading;
using Sig.DeviceAPI;
using SkiaSharp;
using Xunit;

namespace Sig.Tests.Driver
{
    public class SigningTests
    {
        /// <summary>
        /// Searches a 7x7 window around (x, y), so a thin or antialiased line that misses the exact
        /// pixel still counts; callers keep their points at least 3 pixels inside the image.
        /// </summary>
        private static bool Near(SKBitmap image, int x, int y, System.Func<SKColor, bool> colour)
        {
            for (var dx = -3; dx <= 3; dx++)
                for (var dy = -3; dy <= 3; dy++)
                    if (colour(image.GetPixel(x + dx, y + dy))) return true;
            return false;
        }

        [Fact]
        public void A_signature_on_the_grey_pad_is_read_as_an_image_with_its_strokes_and_the_demo_stamp()
        {
            var points = PadHostFixture.PointsFile(PadHostFixture.Stroke((400, 400), (1400, 600)), PadHostFixture.Stroke((1800, 1200), (2800, 300)));
            using var pad = new PadHostFixture("grey", points);
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            var finished = new ManualResetEventSlim();
            pad.Driver.SignFinished += (_, _) => finished.Set();
            // A short SignFinished timeout for the driver, while the wait below allows up to 20
            // seconds for the event.
            pad.Driver.SignFinishedMillisecondsTimeout = 300;

            Assert.Equal(Error.SUCCESS, pad.Driver.StartSignatureMode(SignMode.StandardSign));
            Assert.True(finished.Wait(20000));
            Assert.Equal(Error.SUCCESS, pad.Driver.ReadSignatureImage(640, 320, out byte[] png));

            // The grey pad's 3200x1600 touch area is its 320x160 bitmap, read here at twice its size.
            var image = SKBitmap.Decode(png);
            // Ink is mostly opaque, strongly blue and low in red, which keeps the red stamp from
            // counting as stroke.
            bool Ink(SKColor c) => 150 < c.Alpha && 150 < c.Blue && c.Red < 100;
            // A touch unit is 1/5 of an image pixel here, since 3200 maps to 640. The first
            // stroke's midpoint (900, 500) lands at (180, 100).
            Assert.True(Near(image, 180, 100, Ink));
            // The second stroke's midpoint (2300, 750) lands at (460, 150).
            Assert.True(Near(image, 460, 150, Ink));
            // (150, 250) is touch (750, 1250), far below the first stroke, whose y near x=750 is
            // about 470.
            Assert.False(Near(image, 150, 250, Ink));
            // TestImages.RedPixels called with 80 must count more than 500 pixels.
            Assert.True(500 < TestImages.RedPixels(image, 80));
        }
    }
}
