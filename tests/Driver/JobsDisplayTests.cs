/*
 * Exercises the display and licensing side of the signature-pad driver against a simulated
 * "colour" pad hosted by PadHostFixture, with one test using a bare driver for image conversion.
 * Each pad test first binds the driver with SetDevice, then drives one feature and checks the
 * returned Error codes, the device mode and any events raised. Pen, scroll and sign-finished
 * events arrive asynchronously, so the tests collect them in thread-safe containers and wait with
 * bounded timeouts. Images come from TestImages.Png, which the tests use as a file path and also
 * pass to File.ReadAllBytes and new Bitmap to reach each overload.
 */
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Sig.DeviceAPI;
using Sig.DeviceAPI.Helper;
using Sig.Tests.Crypto;
using SkiaSharp;
using Xunit;

namespace Sig.Tests.Driver
{
    public class JobsDisplayTests
    {
        [Fact]
        public void Simple_dialog_draws_on_the_colour_pad_and_reports_the_pen_points()
        {
            // The first stroke is cut to 5 points and the second to 3. With one pen-up per stroke,
            // that gives 5 + 1 + 3 + 1 = 10 expected events.
            var strokes = new[] { PadHostFixture.Stroke((1000, 1000), (3000, 2000)).Take(5).ToArray(), PadHostFixture.Stroke((6000, 3000), (7000, 3000)).Take(3).ToArray() };
            // The points file makes the simulated pad replay these strokes as pen input.
            using var pad = new PadHostFixture("colour", PadHostFixture.PointsFile(strokes));
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            var pens = new ConcurrentBag<(int, int, PenEventType)>();
            // Subscribing before the dialog starts keeps any early points from being missed.
            pad.Driver.PenEvent += (_, e) => pens.Add((e.X, e.Y, e.PenEventType));

            Assert.Equal(Error.SUCCESS, pad.Driver.SetSimpleDialogMode());
            Assert.Equal(DeviceMode.SimpleDialogSign, pad.Driver.DeviceProperties.Status.Mode);
            // Passing bytes here, rather than a path, reaches the byte-array overload of
            // SetSimpleDialogResourceImage.
            var image = File.ReadAllBytes(TestImages.Png(SKColors.White, 120, 60));
            Assert.Equal(Error.SUCCESS, pad.Driver.SetSimpleDialogResourceImage(image, 10, 20, SelectBuf.ShadowBuffer));
            Assert.Equal(Error.SUCCESS, pad.Driver.SetSimpleDialogClearDisplay(SelectBufClearOption.CurrentBuffer));
            Assert.Equal(Error.SUCCESS, pad.Driver.CreateSimpleDialogText("Please sign", 10, 100, Color.White, Color.Black));
            Assert.Equal(Error.SUCCESS, pad.Driver.UpdateSimpleDialogDisplay(CopyBufOption.CopyShadowToCurrent));
            // A missing path yields FileNotFound, unlike document viewing, where a missing file
            // yields GENERAL_FAILURE.
            Assert.Equal(Error.FileNotFound, pad.Driver.SetSimpleDialogResourceImage("/nonexistent/a.png", 0, 0, SelectBuf.Both, SimpleDialogFileLoadOptions.LoadNewFileToPad));
            var notAnImage = Path.GetTempFileName() + ".png";
            File.WriteAllText(notAnImage, "not an image");
            // The file has an image extension but text content, so the format check, not the path
            // check, must reject it.
            Assert.Equal(Error.InvalidFileFormat, pad.Driver.SetSimpleDialogResourceImage(notAnImage, 0, 0, SelectBuf.Both, SimpleDialogFileLoadOptions.LoadNewFileToPad));

            // Every point as pen down, the last of each stroke also as pen up (handlers run on the thread pool, unordered).
            var expected = strokes.SelectMany(s => s.Select(p => (p.Item1, p.Item2, PenEventType.PenDown))
                .Append((s.Last().Item1, s.Last().Item2, PenEventType.PenUp))).ToList();
            // Polls for up to 50 × 100 ms = 5 seconds and stops as soon as all 10 events have
            // arrived.
            for (var i = 0; i < 50 && pens.Count < expected.Count; i++) Thread.Sleep(100);
            // Both sides are sorted so only the set of events is compared, not their arrival
            // order.
            Assert.Equal(expected.OrderBy(x => x), pens.OrderBy(x => x));
        }

        [Fact]
        public void Continuous_scroll_takes_tiles_and_reports_the_requested_tile()
        {
            using var pad = new PadHostFixture("colour");
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            var scrolls = new BlockingCollection<ScrollEventArgs>();
            pad.Driver.ScrollEvent += (_, e) => scrolls.Add(e);

            // The tile below is 640 pixels wide, the same value passed last here.
            Assert.Equal(Error.SUCCESS, pad.Driver.SetContinuousScrollMode(1, 4, 1, 0, "Sign", 640));
            var tile = TestImages.Png(SKColors.White, 640, 702);
            // Tiles 1 to 3 go through the path, byte-array and Bitmap overloads in turn, so each
            // overload is checked once.
            Assert.Equal(Error.SUCCESS, pad.Driver.UploadContinuousScrollTile(tile, 1, 1, 4));
            Assert.Equal(Error.SUCCESS, pad.Driver.UploadContinuousScrollTile(File.ReadAllBytes(tile), 2, 1, 4));
            Assert.Equal(Error.SUCCESS, pad.Driver.UploadContinuousScrollTile(new Bitmap(tile), 3, 1, 4));
            // Three bytes cannot be decoded as an image, so the upload fails with GENERAL_FAILURE
            // rather than a file error.
            Assert.Equal(Error.GENERAL_FAILURE, pad.Driver.UploadContinuousScrollTile(new byte[] { 1, 2, 3 }, 4, 1, 4));
            // TryTake blocks for up to 5 seconds. The first ScrollEvent asks for tile 1.
            Assert.True(scrolls.TryTake(out var first, 5000));
            Assert.Equal(1, first.RequestedNumber);

            // After an explicit jump to tile 3, the next event reports 3 and marks it as a tile
            // number, not a page number.
            Assert.Equal(Error.SUCCESS, pad.Driver.SetContinuousScrollTileNumber(3, 4, 0));
            Assert.True(scrolls.TryTake(out var next, 5000));
            Assert.Equal((3, false), (next.RequestedNumber, next.IsPageNumber));
        }

        [Fact]
        public void Document_viewing_shows_a_page_from_a_file_a_bitmap_and_bytes()
        {
            using var pad = new PadHostFixture("colour");
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            var page = TestImages.Png(SKColors.White, 800, 1100);

            // The first call switches the device into DocumentView. Pages 1 to 3 of 3 then use the
            // three input overloads.
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDocumentViewing(page, 1, 3));
            Assert.Equal(DeviceMode.DocumentView, pad.Driver.DeviceProperties.Status.Mode);
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDocumentViewing(new Bitmap(page), 2, 3));
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDocumentViewing(File.ReadAllBytes(page), 3, 3));
            // SetSignBackground is checked with only the byte and Bitmap overloads, for pages 2
            // and 3 of 5.
            Assert.Equal(Error.SUCCESS, pad.Driver.SetSignBackground(File.ReadAllBytes(page), 2, 5));
            Assert.Equal(Error.SUCCESS, pad.Driver.SetSignBackground(new Bitmap(page), 3, 5));
            // Undecodable bytes and a missing path both report GENERAL_FAILURE here.
            Assert.Equal(Error.GENERAL_FAILURE, pad.Driver.SetDocumentViewing(new byte[] { 1, 2 }, 1, 1));
            Assert.Equal(Error.GENERAL_FAILURE, pad.Driver.SetDocumentViewing("/nonexistent/page.png", 1, 1));
        }

        [Fact]
        public void Palette_is_set_coloured_and_deleted_on_the_colour_pad()
        {
            using var pad = new PadHostFixture("colour");
            // Before SetDevice, palette calls fail with DeviceNotConnected, so binding the pad
            // must come first.
            Assert.Equal(Error.DeviceNotConnected, pad.Driver.SetPalette(SelectBuf.CurrentBuffer, 100, 200, 0, 320));
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));

            Assert.Equal(Error.SUCCESS, pad.Driver.SetPalette(SelectBuf.CurrentBuffer, 100, 200, 0, 320));
            // Colours are updated for the palette created just above on the same buffer. Deleting
            // by the value 100 then removes it.
            Assert.Equal(Error.SUCCESS, pad.Driver.UpdatePaletteColors(SelectBuf.CurrentBuffer, new[] { SKColors.Red, SKColors.Blue, SKColors.White }));
            Assert.Equal(Error.SUCCESS, pad.Driver.DeletePalette(SelectBuf.CurrentBuffer, 100));
        }

        [Fact]
        public void A_made_licence_and_driver_certificate_load_but_the_signature_stays_stamped()
        {
            var points = PadHostFixture.PointsFile(PadHostFixture.Stroke((3000, 3000), (9000, 5000)));
            using var pad = new PadHostFixture("colour", points);
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));

            // Non-demo product codes with a checksum not made with the licence key.
            var licence = "Validity=unlimited|PrimaryProductCode=006|OtherProductCodes=004017|DemoChoice=false|Evaluate=|TabletPC=|"
                + "TabletPCWinTab=|TcpCytrix=|PDFPluginAsymetric=|#start0123456789ABCDEF0123456789ABCDEF#end";
            // LoadLicensestring takes the licence text as Base64 of its UTF-8 bytes and still
            // reports SUCCESS for this licence.
            Assert.Equal(Error.SUCCESS, pad.Driver.LoadLicensestring(Convert.ToBase64String(Encoding.UTF8.GetBytes(licence))));
            // A driver certificate of a self-signed certificate (no chain to the licence root).
            var keys = TestPki.NewKeys();
            var certificate = TestPki.NewCertificate("CN=Made driver certificate", keys.Public, null, keys.Private);
            var certFile = Path.GetTempFileName();
            // The XML carries the DER encoding of the self-signed certificate in CertificateData,
            // and the literal "AAAA" as its Signature.
            File.WriteAllText(certFile, "<DriverCertificate><ApplicationName>Test</ApplicationName><AllowedDevices>duraSign 10.0</AllowedDevices>"
                + $"<Signature>AAAA</Signature><CertificateData>{Convert.ToBase64String(certificate.GetEncoded())}</CertificateData></DriverCertificate>");
            Assert.Equal(Error.SUCCESS, pad.Driver.LoadLicense(certFile));
            // The driver keeps the certificate file byte for byte, as GetDriverCert returns
            // exactly what was written.
            Assert.Equal(File.ReadAllBytes(certFile), DriverInfo.GetDriverCert().ToArray());
            Assert.Equal(Error.GENERAL_FAILURE, pad.Driver.LoadLicense("/nonexistent/cert.xml"));

            var finished = new ManualResetEventSlim();
            pad.Driver.SignFinished += (_, _) => finished.Set();
            // The timeout is set to 300 ms before signing starts so that SignFinished follows the
            // replayed stroke.
            pad.Driver.SignFinishedMillisecondsTimeout = 300;
            Assert.Equal(Error.SUCCESS, pad.Driver.StartSignatureMode(SignMode.DocumentSign));
            // Waits up to 20 seconds for SignFinished before reading the image.
            Assert.True(finished.Wait(20000));
            Assert.Equal(Error.SUCCESS, pad.Driver.ReadSignatureImage(640, 400, out byte[] png));
            // Despite both loads reporting SUCCESS, the driver still allows the demo stamp.
            Assert.True(DriverInfo.MayDemoStamp());
            var image = SKBitmap.Decode(png);
            // The 640 × 400 PNG must contain more than 500 pixels counted by TestImages.RedPixels
            // with the argument 100.
            Assert.True(500 < TestImages.RedPixels(image, 100));
        }

        [Fact]
        public void An_image_converted_to_soi_and_back_is_the_same_picture()
        {
            // The driver is built directly, with no fixture or SetDevice, so the conversions run
            // without any pad.
            var driver = new Sig.DeviceAPI.Driver();
            var source = TestImages.Png(SKColors.White, 301, 157);
            // Three pixels of the colour whose RGB565 value is the run marker 0xcafe.
            var marked = SKBitmap.Decode(source);
            for (var x = 10; x < 13; x++) marked.SetPixel(x, 5, new SKColor(240, 92, 200));
            // The marked bitmap is written back over the source file, so the conversion and the
            // comparison both use the altered picture.
            File.WriteAllBytes(source, SKImage.FromBitmap(marked).Encode(SKEncodedImageFormat.Png, 100).ToArray());
            var soi = Path.GetTempFileName();
            Assert.Equal(Error.SUCCESS, driver.ConvertImageToSoi(source, soi));
            var original = SKBitmap.Decode(source);
            // The same SOI file is converted back twice, to PNG and to BMP, so each output format
            // is checked against one source.
            foreach (var extension in new[] { ".png", ".bmp" })
            {
                var back = soi + extension;
                Assert.Equal(Error.SUCCESS, driver.ConvertSoiToImage(soi, back));
                var image = SKBitmap.Decode(back);
                Assert.Equal((original.Width, original.Height), (image.Width, image.Height));
                // 16-bit colour: each channel within one step of 5 or 6 bits.
                for (var y = 0; y < image.Height; y++)
                    for (var x = 0; x < image.Width; x++)
                    {
                        SKColor a = original.GetPixel(x, y), b = image.GetPixel(x, y);
                        // A tolerance of under 8 allows a 5-bit channel's step of 256 / 32 = 8.
                        // For example, 247 stored as 240 differs by 7 and passes.
                        Assert.True(Math.Abs(a.Red - b.Red) < 8 && Math.Abs(a.Green - b.Green) < 8 && Math.Abs(a.Blue - b.Blue) < 8);
                    }
            }
            // Both conversion directions report FileNotFound for a missing input, before any
            // output is written.
            Assert.Equal(Error.FileNotFound, driver.ConvertImageToSoi("/nonexistent/a.png", soi));
            Assert.Equal(Error.FileNotFound, driver.ConvertSoiToImage("/nonexistent/a.soi", soi + ".png"));
        }
    }
}
