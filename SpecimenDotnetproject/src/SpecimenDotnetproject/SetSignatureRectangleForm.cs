/*
 * Sends the entered column, row, width and height to SetSignatureRectangle through Form1.Call, and
 * only when that returns true marks Form1.SignrectSet and closes the form.
 */
using System.Windows.Forms;

namespace SpecimenDotnetproject
{
    public partial class SetSignatureRectangleForm : Form
    {
        public SetSignatureRectangleForm() => InitializeComponent();

        private void setButton_Click(object sender, EventArgs e)
        {
            if (Form1.Call(d => d.SetSignatureRectangle((int)columnUpDown.Value, (int)rowUpDown.Value, (int)widthUpDown.Value, (int)heightUpDown.Value)))
            {
                Form1.SignrectSet = true;
                Close();
            }
        }
    }
}
