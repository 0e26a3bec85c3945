namespace SpecimenDotnetproject {
    public partial class ButtonConfigForm : System.Windows.Forms.Form {
        private System.Windows.Forms.ComboBox kindComboBox;
        private System.Windows.Forms.CheckBox enabledCheckBox;
        private System.Windows.Forms.CheckBox visibleCheckBox;
        private System.Windows.Forms.Button colourButton;
        private System.Windows.Forms.Button setButton;
        private System.Windows.Forms.ColorDialog colorDialog1;

        private void InitializeComponent()
        {
            this.kindComboBox = new System.Windows.Forms.ComboBox();
            this.enabledCheckBox = new System.Windows.Forms.CheckBox();
            this.visibleCheckBox = new System.Windows.Forms.CheckBox();
            this.colourButton = new System.Windows.Forms.Button();
            this.setButton = new System.Windows.Forms.Button();
            this.colorDialog1 = new System.Windows.Forms.ColorDialog();
            this.SuspendLayout();
            this.kindComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.kindComboBox.Location = new System.Drawing.Point(12, 12);
            this.kindComboBox.Name = "kindComboBox";
            this.kindComboBox.Size = new System.Drawing.Size(200, 21);
            this.kindComboBox.SelectedIndexChanged += new System.EventHandler(this.kindComboBox_SelectedIndexChanged);
            this.enabledCheckBox.Location = new System.Drawing.Point(12, 44);
            this.enabledCheckBox.Name = "enabledCheckBox";
            this.enabledCheckBox.Size = new System.Drawing.Size(95, 24);
            this.enabledCheckBox.Text = "Enabled";
            this.visibleCheckBox.Location = new System.Drawing.Point(117, 44);
            this.visibleCheckBox.Name = "visibleCheckBox";
            this.visibleCheckBox.Size = new System.Drawing.Size(95, 24);
            this.visibleCheckBox.Text = "Visible";
            this.colourButton.Location = new System.Drawing.Point(12, 76);
            this.colourButton.Name = "colourButton";
            this.colourButton.Size = new System.Drawing.Size(95, 28);
            this.colourButton.Text = "Colour...";
            this.colourButton.Click += new System.EventHandler(this.colourButton_Click);
            this.setButton.Location = new System.Drawing.Point(117, 76);
            this.setButton.Name = "setButton";
            this.setButton.Size = new System.Drawing.Size(95, 28);
            this.setButton.Text = "Set";
            this.setButton.Click += new System.EventHandler(this.setButton_Click);
            this.ClientSize = new System.Drawing.Size(224, 116);
            this.Controls.Add(this.setButton);
            this.Controls.Add(this.colourButton);
            this.Controls.Add(this.visibleCheckBox);
            this.Controls.Add(this.enabledCheckBox);
            this.Controls.Add(this.kindComboBox);
            this.Name = "ButtonConfigForm";
            this.Text = "Button bar";
            this.ResumeLayout(false);
        }
    }
}
