/*
 * Runs two captures on the Tablet PC device: it selects the one tablet device, sets a 200x100
 * signature rectangle and collects the pad events in a BlockingCollection. It then calls the
 * capture form's mouse handlers through reflection on the form's thread. After each capture it
 * checks the events, that the form is disposed, and that the PNG read back has ink along the
 * strokes, none elsewhere and red stamp pixels in its top rows.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Windows.Forms;
using Sig.DeviceAPI;
using SkiaSharp;
using TabletPc;
using Xunit;

namespace Sig.Tests.Tablet
{
    public class TabletDriverTests
    {
        /// <summary>
        /// Calls the form's own mouse handler (OnMouseDown, OnMouseMove, OnMouseUp) on the form's thread.
        /// </summary>
        private static void RaiseMouse(SignatureRectangleForm form, string handler, int x, int y) => form.Invoke(new Action(() =>
            typeof(SignatureRectangleForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) })));

        [Fact]
        public void Each_capture_on_the_Tablet_PC_form_raises_the_pad_events_and_gives_a_stamped_image_of_its_strokes()
        {
            using var driver = new Sig.DeviceAPI.Driver();
            // The filter lists only Tablet PC devices, and Single fails unless exactly one is
            // found.
            Assert.Equal(Error.SUCCESS, driver.EnumerateDevices(out var names, out _, FilterDeviceKind.dkTabletPC));
            Assert.Equal(Error.SUCCESS, driver.SetDevice(names.Single()));
            // The rectangle is as large as the image read back below, so the ink checks use the
            // mouse points as image pixels.
            Assert.Equal(Error.SUCCESS, driver.SetSignatureRectangle(30, 40, 200, 100));
            var events = new BlockingCollection<string>();
            driver.SignStarted += (_, _) => events.Add("started");
            driver.PenEvent += (_, e) => events.Add($"{e.PenEventType} {e.X},{e.Y}");
            driver.SignFinished += (_, _) => events.Add("finished");
            // This stays well under the 10 000 ms that the event reader below waits for
            // "finished".
            driver.SignFinishedMillisecondsTimeout = 1000;

            // Two passes check that a second capture gets a new form after the first form has been
            // disposed.
            for (var capture = 0; capture < 2; capture++)
            {
                Assert.Equal(Error.SUCCESS, driver.StartSignatureMode(SignMode.StandardSign));
                // The runner holds the current form; IfNone throws when no capture form exists.
                var form = Sig.DeviceAPI.Driver._tabletRunner.Map(r => r.Form!).IfNone(() => throw new Exception("no form"));
                void Mouse(string handler, int x, int y) => RaiseMouse(form, handler, x, y);
                Mouse("OnMouseDown", 5, 50);
                Mouse("OnMouseMove", 60, 50);
                Mouse("OnMouseUp", 100, 50);
                Mouse("OnMouseDown", 150, 20);
                Mouse("OnMouseUp", 198, 98);

                // The events arrive from another thread, so they are sorted. The culture comparer
                // puts "PenDown 150,20" before "PenDown 5,50" because '1' sorts before '5'. The
                // token throws after 10 s if "finished" never comes.
                var got = events.GetConsumingEnumerable(new CancellationTokenSource(10000).Token).TakeWhile(e => e != "finished").OrderBy(e => e);
                // The test expects no entry for the mouse move.
                Assert.Equal(new[] { "PenDown 150,20", "PenDown 5,50", "PenUp 100,50", "PenUp 198,98", "started" }, got);
                Assert.True(form.IsDisposed);
                Assert.Equal(Error.SUCCESS, driver.ReadSignatureImage(200, 100, out byte[] png));

                var image = SKBitmap.Decode(png);
                bool Ink(int x, int y) => image.GetPixel(x, y) is var c && 150 < c.Alpha && 150 < c.Blue && c.Red < 100;
                // (174, 59) lies on the straight line from the down point (150, 20) to the up
                // point (198, 98): 20 + 24 × 78 / 48 = 59.
                Assert.True(Ink(60, 50) && Ink(174, 59));
                Assert.False(Ink(60, 80));
                Assert.True(50 < TestImages.RedPixels(image, 25));
            }
        }
    }
}
