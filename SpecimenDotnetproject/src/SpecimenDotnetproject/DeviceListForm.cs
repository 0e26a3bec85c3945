/*
 * Lists the devices that the driver finds for the filter that Form1 stored in devfilter before
 * opening this form. Picking a name makes it the driver's device and closes the list.
 */
using System.Windows.Forms;

namespace SpecimenDotnetproject
{
    public partial class DeviceListForm : Form
    {
        public DeviceListForm()
        {
            InitializeComponent();
            Text = $"Devices ({devfilter})";
            // A local assigned only inside the lambda is not definitely assigned afterwards, so it
            // starts empty.
            string[] names = new string[0];
            if (Form1.Call(d => d.EnumerateDevices(out names, out _, devfilter)))
                listBox1.Items.AddRange(names);
        }

        private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBox1.SelectedItem is string name && Form1.Call(d => d.SetDevice(name)))
            {
                // SetDevice gives the new pad its default signature rectangle.
                Form1.SignrectSet = false;
                Close();
            }
        }
    }
}
