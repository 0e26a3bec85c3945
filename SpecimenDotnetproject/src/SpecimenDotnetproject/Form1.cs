/*
 * The main window of the sample. Every driver action goes through Call, which shows the failure
 * and returns true only on SUCCESS, so each handler acts on its result only when the call
 * succeeded. Dialogs for device choice, buttons, features, pad files, promo screen and signature
 * rectangle open modally from the menu. The signing buttons start and stop capture and then read
 * back the image, biometric data or notary info.
 */
using System.Drawing;
using System.Windows.Forms;
using Sig.DeviceAPI;
using showNotepad;

namespace SpecimenDotnetproject
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
            // One filter menu item is added per FilterDeviceKind value. Each foreach iteration has
            // its own kind, so each click stores its own filter before it opens the list.
            foreach (FilterDeviceKind kind in Enum.GetValues(typeof(FilterDeviceKind)))
                DeviceSearchFilterMenuItem.DropDownItems.Add(kind.ToString(), null, (s, e) =>
                {
                    DeviceListForm.devfilter = kind;
                    new DeviceListForm().ShowDialog(this);
                });
        }

        /// <summary>
        /// Runs one driver action; says so when no driver is set or the driver returned an error.
        /// </summary>
        public static bool Call(Func<IDriver, Error> action)
        {
            // Every dialog relies on this check, so none of them can reach the driver before it is
            // set.
            if (driverInterface == null)
            {
                MessageBox.Show("No driver is set.", "Specimen");
                return false;
            }
            Error error = action(driverInterface);
            if (error != Error.SUCCESS)
                MessageBox.Show($"The driver returned {error} (0x{(int)error:X}).", "Specimen");
            return error == Error.SUCCESS;
        }

        private void buttonConfigMenuItem_Click(object sender, EventArgs e) => new ButtonConfigForm().ShowDialog(this);
        private void featuresMenuItem_Click(object sender, EventArgs e) => new FeatureListForm().ShowDialog(this);
        private void padFilesMenuItem_Click(object sender, EventArgs e) => new PadFileOperationForm().ShowDialog(this);
        private void promoScreenMenuItem_Click(object sender, EventArgs e) => new PromoScreenForm().ShowDialog(this);
        private void signRectMenuItem_Click(object sender, EventArgs e) => new SetSignatureRectangleForm().ShowDialog(this);

        // Without SetSignatureRectangleForm the pad keeps the default rectangle that SetDevice set.
        private void startButton_Click(object sender, EventArgs e)
        {
            if (Call(d => d.StartSignatureMode(SignMode.StandardSign)))
                Text = SignrectSet ? "Specimen - signing in the chosen rectangle" : "Specimen - signing in the pad's default rectangle";
        }

        private void stopButton_Click(object sender, EventArgs e) => Call(d => d.StopSignatureCapture());

        private void showImageButton_Click(object sender, EventArgs e)
        {
            // Initialised because a variable assigned only inside the lambda is not definitely
            // assigned here.
            Bitmap? bitmap = null;
            // The image is asked for at the picture box's size, so it fills the box without
            // scaling.
            if (Call(d => d.ReadSignatureImage(pictureBox1.Width, pictureBox1.Height, out bitmap)))
                pictureBox1.Image = bitmap;
        }

        private void saveImageButton_Click(object sender, EventArgs e)
        {
            if (folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
                Call(d => d.ReadSignatureImage(pictureBox1.Width, pictureBox1.Height,
                    System.IO.Path.Combine(folderBrowserDialog1.SelectedPath, "signature.png")));
        }

        private void backgroundButton_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                Call(d => d.SetSignBackground(openFileDialog1.FileName));
        }

        private void bioDataButton_Click(object sender, EventArgs e)
        {
            // Starts empty for the same definite-assignment reason as the bitmap above.
            string bioData = "";
            if (Call(d => d.ReadSignatureBiometricData(out bioData)))
                NotepadHelper.ShowMessage(bioData, "Biometric data");
        }

        private void notaryInfoButton_Click(object sender, EventArgs e)
        {
            string notaryInfo = "";
            if (Call(d => d.ReadSignatureNotaryInfo(out notaryInfo)))
                NotepadHelper.ShowMessage(notaryInfo, "Notary info");
        }
    }
}
