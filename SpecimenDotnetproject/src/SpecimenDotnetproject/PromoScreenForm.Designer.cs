namespace SpecimenDotnetproject {
    public partial class PromoScreenForm : System.Windows.Forms.Form {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown numberUpDown;
        private System.Windows.Forms.ComboBox orientationComboBox;
        private System.Windows.Forms.NumericUpDown screenTimeUpDown;
        private System.Windows.Forms.Button uploadButton;
        private System.Windows.Forms.Button removeButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.numberUpDown = new System.Windows.Forms.NumericUpDown();
            this.orientationComboBox = new System.Windows.Forms.ComboBox();
            this.screenTimeUpDown = new System.Windows.Forms.NumericUpDown();
            this.uploadButton = new System.Windows.Forms.Button();
            this.removeButton = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.numberUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.screenTimeUpDown)).BeginInit();
            this.SuspendLayout();
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(300, 18);
            this.label1.Text = "Slot number, orientation, screen time (s)";
            this.numberUpDown.Location = new System.Drawing.Point(12, 30);
            this.numberUpDown.Maximum = new decimal(new int[] { 10, 0, 0, 0 });
            this.numberUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numberUpDown.Name = "numberUpDown";
            this.numberUpDown.Size = new System.Drawing.Size(60, 20);
            this.orientationComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.orientationComboBox.Location = new System.Drawing.Point(80, 30);
            this.orientationComboBox.Name = "orientationComboBox";
            this.orientationComboBox.Size = new System.Drawing.Size(110, 21);
            this.screenTimeUpDown.Location = new System.Drawing.Point(198, 30);
            this.screenTimeUpDown.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            this.screenTimeUpDown.Name = "screenTimeUpDown";
            this.screenTimeUpDown.Size = new System.Drawing.Size(60, 20);
            this.screenTimeUpDown.Value = new decimal(new int[] { 5, 0, 0, 0 });
            this.uploadButton.Location = new System.Drawing.Point(12, 62);
            this.uploadButton.Name = "uploadButton";
            this.uploadButton.Size = new System.Drawing.Size(120, 28);
            this.uploadButton.Text = "Upload...";
            this.uploadButton.Click += new System.EventHandler(this.uploadButton_Click);
            this.removeButton.Location = new System.Drawing.Point(138, 62);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(120, 28);
            this.removeButton.Text = "Remove";
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            this.openFileDialog1.Filter = "Images|*.bmp;*.png;*.jpg|All files|*.*";
            this.ClientSize = new System.Drawing.Size(300, 102);
            this.Controls.Add(this.removeButton);
            this.Controls.Add(this.uploadButton);
            this.Controls.Add(this.screenTimeUpDown);
            this.Controls.Add(this.orientationComboBox);
            this.Controls.Add(this.numberUpDown);
            this.Controls.Add(this.label1);
            this.Name = "PromoScreenForm";
            this.Text = "Promo screens";
            ((System.ComponentModel.ISupportInitialize)(this.numberUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.screenTimeUpDown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
