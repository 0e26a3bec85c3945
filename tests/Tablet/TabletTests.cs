using System.Collections.Concurrent;
using System.Reflection;
using System.Windows.Forms;
using Sig.DeviceAPI.Internal.Tablet;
using TabletPc;
using Xunit;

namespace Sig.Tests.Tablet
{
    public class TabletTests
    {
        /// <summary>
        /// Calls the form's own mouse handler (OnMouseDown, OnMouseMove, OnMouseUp) on the form's thread.
        /// </summary>
        internal static void RaiseMouse(SignatureRectangleForm form, string handler, int x, int y) => form.Invoke(new Action(() =>
            typeof(SignatureRectangleForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) })));

        [Fact]
        public async Task Strokes_on_the_form_reach_the_poller_with_line_numbers_and_pressure_until_Exit()
        {
            var digitizer = DigitizerMask.Get(SignatureRectangleForm.GetDigitizers().Single());
            var runner = Runner.Run(digitizer, 30, 40, 200, 100, IntPtr.Zero).IfNone(() => throw new Exception("no form"));
            var form = runner.Form!;
            var reports = new BlockingCollection<TabletPenArgs>();
            var polling = runner.StartPolling(CancellationToken.None, reports.Add);
            void Mouse(string handler, int x, int y) => RaiseMouse(form, handler, x, y);

            Mouse("OnMouseMove", 1, 1);
            Mouse("OnMouseDown", 5, 6);
            Mouse("OnMouseMove", 15, 16);
            Mouse("OnMouseUp", 25, 26);
            Mouse("OnMouseDown", 7, 8);
            var got = reports.GetConsumingEnumerable(new CancellationTokenSource(5000).Token).Take(4).ToList();

            Assert.Equal(Digitizer.Mouse, digitizer);
            Assert.Equal(new System.Drawing.Rectangle(30, 40, 200, 100), form.Bounds);
            Assert.Equal(new[] { TabletPenUpDown.Down, TabletPenUpDown.None, TabletPenUpDown.Up, TabletPenUpDown.Down }, got.Select(a => a.UpDown).ToArray());
            Assert.Equal(new[] { (1, 5, 6, 1, 5, 6), (1, 5, 6, 1, 15, 16), (1, 15, 16, 1, 25, 26), (2, 7, 8, 2, 7, 8) },
                got.Select(a => (a.LineNumber1, a.X1, a.Y1, a.LineNumber2, a.X2, a.Y2)).ToArray());
            Assert.Equal(new[] { Runner.MaxPressure, Runner.MaxPressure, Runner.PRESSURE_MIN, Runner.MaxPressure }, got.Select(a => a.Pressure).ToArray());
            Assert.Equal(got.Select(a => a.Pressure).ToArray(), got.Select(a => a.BioMatrix.BioData[Runner.BioDataIndex.Pressure]).ToArray());
            Assert.Equal(Runner.MaxPressure, got[2].Z1);

            Runner.Exit(runner);
            Assert.True(form.IsDisposed);
            Assert.Same(polling, await Task.WhenAny(polling, Task.Delay(5000)));
        }
    }
}
