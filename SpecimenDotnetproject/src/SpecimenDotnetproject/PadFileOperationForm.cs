/*
 * Manages the files stored on the pad. The list box is built from files in the same order, so a
 * selected index is also an index into files. Upload, rename and delete rebuild the list after a
 * successful call. Download asks for a local path and defaults it to the pad's file name.
 */
using System.Windows.Forms;
using Sig.DeviceAPI;

namespace SpecimenDotnetproject
{
    public partial class PadFileOperationForm : Form
    {
        /// <summary>
        /// Replaced by GetFileInfo's out value on each ListFiles call.
        /// </summary>
        private List<PadFileInfo> files = new();

        public PadFileOperationForm()
        {
            InitializeComponent();
            ListFiles();
        }

        private void ListFiles()
        {
            // The list is cleared first, so a failed GetFileInfo leaves it empty rather than
            // stale.
            listBox1.Items.Clear();
            if (Form1.Call(d => d.GetFileInfo(out files)))
                listBox1.Items.AddRange(files.Select(f => (object)$"{f.Name}  ({f.Size} bytes)").ToArray());
        }

        /// <summary>
        /// With nothing selected this gives an empty name, and that empty name is what the driver
        /// calls below receive.
        /// </summary>
        private string SelectedName => listBox1.SelectedIndex < 0 ? "" : files[listBox1.SelectedIndex].Name;

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e) => nameTextBox.Text = SelectedName;

        private void toPadButton_Click(object sender, EventArgs e)
        {
            // The pad copy is named after the local file without its folder, for example
            // C:\in\logo.bmp becomes logo.bmp.
            if (openFileDialog1.ShowDialog(this) == DialogResult.OK && Form1.Call(d => d.CopyFileToDevice(openFileDialog1.FileName, Path.GetFileName(openFileDialog1.FileName))))
                ListFiles();
        }

        private void fromPadButton_Click(object sender, EventArgs e)
        {
            saveFileDialog1.FileName = SelectedName;
            if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
                Form1.Call(d => d.CopyFileFromDevice(SelectedName, saveFileDialog1.FileName));
        }

        private void renameButton_Click(object sender, EventArgs e)
        {
            // The new name is taken from the text box, which selecting a file fills with its
            // current name.
            if (Form1.Call(d => d.RenameFileOnPad(SelectedName, nameTextBox.Text)))
                ListFiles();
        }

        private void deleteButton_Click(object sender, EventArgs e)
        {
            if (Form1.Call(d => d.DeleteFileFromPad(SelectedName)))
                ListFiles();
        }
    }
}
