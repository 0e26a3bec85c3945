/*
 * Lets the user upload or remove a promo screen: the slot number, orientation and display time
 * come from the form's controls, and each request goes to Form1.Call as a lambda.
 */
using System.Windows.Forms;
using Sig.DeviceAPI;

namespace SpecimenDotnetproject
{
    public partial class PromoScreenForm : Form
    {
        public PromoScreenForm()
        {
            InitializeComponent();
            // Lists every DisplayOrientation value and preselects the first, so Orientation has an
            // item to cast from the start.
            orientationComboBox.Items.AddRange(Enum.GetValues(typeof(DisplayOrientation)).Cast<object>().ToArray());
            orientationComboBox.SelectedIndex = 0;
        }

        private DisplayOrientation Orientation => (DisplayOrientation)orientationComboBox.SelectedItem;

        private void uploadButton_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
                Form1.Call(d => d.UploadPromoScreen(openFileDialog1.FileName, (int)numberUpDown.Value, Orientation, (int)screenTimeUpDown.Value));
        }

        private void removeButton_Click(object sender, EventArgs e) =>
            Form1.Call(d => d.RemovePromoscreen((int)numberUpDown.Value, Orientation));
    }
}
