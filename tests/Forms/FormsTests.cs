/*
 * Shows each form of the specimen program and drives it through its own controls against a colour
 * pad simulated by PadHostFixture. Form1.driverInterface is static, and every form reaches the pad
 * through it, so each test sets it before the form is built. Ui.Answering wraps each button click
 * that may open a dialog. It answers file dialogs with a path and returns the captions of any
 * message boxes it closed, so an empty list means the action reported no error. Results are
 * checked on the pad through the driver, not through the form.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Sig.DeviceAPI;
using Sig.Tests.Driver;
using SpecimenDotnetproject;
using Xunit;

namespace Sig.Tests.Forms
{
    /// <summary>
    /// Each form of the specimen program, shown and driven through its own controls against PadHost's colour pad.
    /// </summary>
    public class FormsTests
    {
        /// <summary>
        /// Creates the colour pad and hands its driver to the forms. With select false the device
        /// stays unset, which the device-list test needs so it can watch the selection happen.
        /// </summary>
        static PadHostFixture Pad(string? points = null, bool select = true)
        {
            var pad = new PadHostFixture("colour", points);
            Form1.driverInterface = pad.Driver;
            if (select) Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            return pad;
        }

        /// <summary>
        /// DoEvents after Show lets the form's load and layout handlers run before its controls are
        /// read.
        /// </summary>
        static T Shown<T>(T form) where T : Form
        {
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// File names as the pad itself reports them, independent of what the form lists.
        /// </summary>
        static string[] PadFiles(PadHostFixture pad)
        {
            Assert.Equal(Error.SUCCESS, pad.Driver.GetFileInfo(out var files));
            return files.Select(f => f.Name).ToArray();
        }

        [Fact]
        public void DeviceListForm_lists_the_pad_and_choosing_it_sets_the_device()
        {
            using var pad = Pad(select: false);
            // The filter is a static field read by the new form, so it is set before construction.
            DeviceListForm.devfilter = FilterDeviceKind.dkPriraVo;
            using var form = Shown(new DeviceListForm());
            var list = Ui.Get<ListBox>(form, "listBox1");
            Assert.EndsWith("SN: PH0000001", (string)list.Items.Cast<string>().Single());
            // Still null, so the assignment below is what selects the device.
            Assert.Null(pad.Driver.DeviceProperties);

            // Choosing the entry is the only action; the form's handler must set the device and
            // close the form.
            list.SelectedIndex = 0;

            Assert.Equal("PH0000001", pad.Driver.DeviceProperties.Hardware.SerialNumber);
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void FeatureListForm_shows_the_features_and_hardware_of_the_pad()
        {
            using var pad = Pad();
            using var form = Shown(new FeatureListForm());
            var lines = Ui.Get<ListBox>(form, "listBox1").Items.Cast<string>().ToArray();
            Assert.Contains("ColorDeviceSupport = 1", lines);
            Assert.Contains("SerialNumber = PH0000001", lines);
            // The width is compared with the driver's own reading, not a fixed number.
            Assert.Contains($"DisplayWidth = {pad.Driver.DeviceProperties.Hardware.DisplayWidth}", lines);
        }

        [Fact]
        public void ButtonConfigForm_sets_a_button_that_the_pad_then_reports()
        {
            using var pad = Pad();
            using var form = Shown(new ButtonConfigForm());
            var kind = Ui.Get<ComboBox>(form, "kindComboBox");
            kind.SelectedItem = ButtonKind.Repeat;
            Ui.Get<CheckBox>(form, "visibleCheckBox").Checked = false;
            // The colour is taken from the button's BackColor. Green 128 is expected back as G,
            // with R at 0.
            Ui.Get<Button>(form, "colourButton").BackColor = Color.FromArgb(255, 0, 128, 0);

            Assert.Empty(Ui.Answering(null, Ui.Get<Button>(form, "setButton").PerformClick));

            // Selecting the pad again drops the driver's cached bars, so the bar is read from the pad.
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            Assert.Equal(Error.SUCCESS, pad.Driver.GetButtonConfig(out var bar, ButtonBarMode.Signature));
            var repeat = bar.Configs[ButtonKind.Repeat];
            // Visible is false and Enabled stays true; the colour channels come back from the pad
            // as 128 and 0.
            Assert.Equal((false, true, 128, 0), (repeat.Visible, repeat.Enabled, (int)repeat.G, (int)repeat.R));
            // Other kinds of the bar are left as they were.
            Assert.True(bar.Configs[ButtonKind.Ok].Visible);
        }

        [Fact]
        public void PadFileOperationForm_copies_renames_and_deletes_files_on_the_pad()
        {
            using var pad = Pad();
            using var form = Shown(new PadFileOperationForm());
            var local = Path.GetTempFileName();
            File.WriteAllText(local, "pad file");
            var list = Ui.Get<ListBox>(form, "listBox1");
            // Clicks a named button, answering any file dialog with path, and requires that no
            // message box appeared.
            void Click(string button, string? path = null) => Assert.Empty(Ui.Answering(path, Ui.Get<Button>(form, button).PerformClick));

            // The file dialog receives the temp file, and the pad then lists it under its bare
            // file name.
            Click("toPadButton", local);
            Assert.Contains(Path.GetFileName(local), PadFiles(pad));
            // The pad holds only that file, so index 0 is the one to rename.
            list.SelectedIndex = 0;
            Ui.Get<TextBox>(form, "nameTextBox").Text = "renamed.txt";
            Click("renameButton");
            // The rename replaces the old name rather than adding a copy.
            Assert.Equal(new[] { "renamed.txt" }, PadFiles(pad));
            list.SelectedIndex = 0;
            // The save dialog gets a new local path, so the contents read back are the pad's own
            // copy.
            Click("fromPadButton", local + ".back");
            Assert.Equal("pad file", File.ReadAllText(local + ".back"));
            Click("deleteButton");
            Assert.Empty(PadFiles(pad));
            // After the delete the form's list is emptied, not just the pad.
            Assert.Equal(0, list.Items.Count);
        }

        [Fact]
        public void PromoScreenForm_uploads_and_removes_a_promo_screen()
        {
            using var pad = Pad();
            using var form = Shown(new PromoScreenForm());
            // A separate path with a .png suffix, so the saved image is not the empty file
            // GetTempFileName created.
            var png = Path.GetTempFileName() + ".png";
            using (var image = new Bitmap(100, 100)) image.Save(png, System.Drawing.Imaging.ImageFormat.Png);

            Assert.Empty(Ui.Answering(png, Ui.Get<Button>(form, "uploadButton").PerformClick));
            // The upload is stored on the pad under this fixed file name, which is what the
            // removal must make disappear.
            Assert.Contains("PromoScreen1L.soi", PadFiles(pad));
            Assert.Empty(Ui.Answering(null, Ui.Get<Button>(form, "removeButton").PerformClick));
            Assert.DoesNotContain("PromoScreen1L.soi", PadFiles(pad));
        }

        [Fact]
        public void SetSignatureRectangleForm_sets_the_rectangle_and_SignrectSet()
        {
            using var pad = Pad();
            // SignrectSet is static and survives other tests, so it is cleared first to prove that
            // this form sets it.
            Form1.SignrectSet = false;
            using var form = Shown(new SetSignatureRectangleForm());
            foreach (var (name, value) in new[] { ("columnUpDown", 10), ("rowUpDown", 20), ("widthUpDown", 400), ("heightUpDown", 200) })
                Ui.Get<NumericUpDown>(form, name).Value = value;

            Assert.Empty(Ui.Answering(null, Ui.Get<Button>(form, "setButton").PerformClick));
            Assert.True(Form1.SignrectSet);
            // On success the form closes itself.
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Form1_shows_the_error_of_a_failed_action_and_the_signature_drawn_on_the_pad()
        {
            // A single stroke from (2100, 6600) to (18300, 11700); a quarter of the way along it
            // passes (6150, 7875), and three quarters of the way it passes (14250, 10425).
            var points = PadHostFixture.PointsFile(PadHostFixture.Stroke((2100, 6600), (18300, 11700)));
            using var pad = Pad(points);
            Form1.SignrectSet = false;
            using var form = Shown(new Form1());
            var picture = Ui.Get<PictureBox>(form, "pictureBox1");
            var finished = new ManualResetEventSlim();
            pad.Driver.SignFinished += (_, _) => finished.Set();
            pad.Driver.SignFinishedMillisecondsTimeout = 300;

            // Before any signing there is no image: Call shows the driver's error.
            Assert.Single(Ui.Answering(null, Ui.Get<Button>(form, "showImageButton").PerformClick));
            Assert.Null(picture.Image);

            Assert.Empty(Ui.Answering(null, Ui.Get<Button>(form, "startButton").PerformClick));
            // The title tells that, with SignrectSet false, signing uses the pad's default
            // rectangle.
            Assert.Equal("Specimen - signing in the pad's default rectangle", form.Text);
            // Messages are pumped for up to 400 x 50 ms = 20 s while waiting, so the form keeps
            // processing events until SignFinished has been raised.
            for (var i = 0; i < 400 && !finished.IsSet; i++) { Application.DoEvents(); Thread.Sleep(50); }
            Assert.True(finished.IsSet);
            Assert.Empty(Ui.Answering(null, Ui.Get<Button>(form, "showImageButton").PerformClick));

            // The picture shows the pad's 866x276 signature rectangle at display pixel 40,290 (21.27 touch units a
            // pixel), fitted and centred: ink on the stroke, none beside it.
            var image = (Bitmap)picture.Image;
            // The smaller ratio fits the whole 866x276 rectangle into the picture; the other axis
            // is centred by the offsets below.
            var scale = Math.Min(image.Width / 866.0, image.Height / 276.0);
            // Touch 6150 is about 289.1 display pixels, or 249.1 into the rectangle; it is scaled
            // and then shifted by half the unused width.
            int X(int touch) => (int)((touch / 21.27 - 40) * scale + (image.Width - 866 * scale) / 2);
            // Touch 7875 is about 370.2 display pixels, or 80.2 into the rectangle from row 290.
            int Y(int touch) => (int)((touch / 21.27 - 290) * scale + (image.Height - 276 * scale) / 2);
            // Checks a 9x9 window: d % 9 - 4 and d / 9 - 4 each run from -4 to 4. Blue above 150
            // and red below 100 count as ink.
            bool Ink(int x, int y) => Enumerable.Range(0, 81).Any(d => image.GetPixel(X(x) + d % 9 - 4, Y(y) + d / 9 - 4) is var c && c.B > 150 && c.R < 100);
            Assert.True(Ink(6150, 7875));
            Assert.True(Ink(14250, 10425));
            // This point has the x of the first point and the y of the second, so it lies off the
            // line.
            Assert.False(Ink(6150, 10425));
        }
    }
}
