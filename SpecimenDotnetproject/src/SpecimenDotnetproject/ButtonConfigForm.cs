/*
 * Shows the driver's button bar for the signing screen and edits one button at a time. The bar is
 * read once when the form opens. The combo box lists its button kinds, and choosing one loads that
 * button's flags and colour into the controls. Set writes the controls back into the same
 * ButtonConfig object and sends the whole bar to the driver.
 */
using System.Drawing;
using System.Windows.Forms;
using Sig.DeviceAPI;

namespace SpecimenDotnetproject
{
    public partial class ButtonConfigForm : Form
    {
        private ButtonBar? buttonBar;

        public ButtonConfigForm()
        {
            InitializeComponent();
            // The bar of the signing screen: between signings the pad shows its logo screen, which has none.
            if (Form1.Call(d => d.GetButtonConfig(out buttonBar, ButtonBarMode.Signature)))
                kindComboBox.Items.AddRange(buttonBar!.Configs.Keys.Cast<object>().ToArray());
            // An empty list raises no SelectedIndexChanged, so Selected is never read while the
            // bar is missing.
            if (kindComboBox.Items.Count > 0)
                kindComboBox.SelectedIndex = 0;
            // With no kinds the buttons stay disabled, because Selected would cast a null
            // SelectedItem.
            setButton.Enabled = colourButton.Enabled = kindComboBox.Items.Count > 0;
        }

        /// <summary>
        /// This is read again on each use and always looks up the current combo box item in the
        /// bar's dictionary.
        /// </summary>
        private ButtonConfig Selected => buttonBar!.Configs[(ButtonKind)kindComboBox.SelectedItem];

        private void kindComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            enabledCheckBox.Checked = Selected.Enabled;
            visibleCheckBox.Checked = Selected.Visible;
            colourButton.BackColor = Color.FromArgb(Selected.A, Selected.R, Selected.G, Selected.B);
        }

        private void colourButton_Click(object sender, EventArgs e)
        {
            colorDialog1.Color = colourButton.BackColor;
            if (colorDialog1.ShowDialog(this) == DialogResult.OK)
                colourButton.BackColor = colorDialog1.Color;
        }

        private void setButton_Click(object sender, EventArgs e)
        {
            Selected.Enabled = enabledCheckBox.Checked;
            Selected.Visible = visibleCheckBox.Checked;
            Color c = colourButton.BackColor;
            // This changes the config held in buttonBar, so the SetButtonConfig call below sends
            // the edited values.
            Selected.FromArgb(c.A, c.R, c.G, c.B);
            Form1.Call(d => d.SetButtonConfig(buttonBar!));
        }
    }
}
