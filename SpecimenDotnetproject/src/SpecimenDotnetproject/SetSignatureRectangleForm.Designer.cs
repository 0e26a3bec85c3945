namespace SpecimenDotnetproject {
    public partial class SetSignatureRectangleForm : System.Windows.Forms.Form {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown columnUpDown;
        private System.Windows.Forms.NumericUpDown rowUpDown;
        private System.Windows.Forms.NumericUpDown widthUpDown;
        private System.Windows.Forms.NumericUpDown heightUpDown;
        private System.Windows.Forms.Button setButton;

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.columnUpDown = new System.Windows.Forms.NumericUpDown();
            this.rowUpDown = new System.Windows.Forms.NumericUpDown();
            this.widthUpDown = new System.Windows.Forms.NumericUpDown();
            this.heightUpDown = new System.Windows.Forms.NumericUpDown();
            this.setButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.columnUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rowUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.widthUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.heightUpDown)).BeginInit();
            this.SuspendLayout();
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(276, 18);
            this.label1.Text = "Column, row, width, height";
            this.columnUpDown.Location = new System.Drawing.Point(12, 30);
            this.columnUpDown.Maximum = new decimal(new int[] { 4096, 0, 0, 0 });
            this.columnUpDown.Name = "columnUpDown";
            this.columnUpDown.Size = new System.Drawing.Size(62, 20);
            this.rowUpDown.Location = new System.Drawing.Point(82, 30);
            this.rowUpDown.Maximum = new decimal(new int[] { 4096, 0, 0, 0 });
            this.rowUpDown.Name = "rowUpDown";
            this.rowUpDown.Size = new System.Drawing.Size(62, 20);
            this.widthUpDown.Location = new System.Drawing.Point(152, 30);
            this.widthUpDown.Maximum = new decimal(new int[] { 4096, 0, 0, 0 });
            this.widthUpDown.Name = "widthUpDown";
            this.widthUpDown.Size = new System.Drawing.Size(62, 20);
            this.heightUpDown.Location = new System.Drawing.Point(222, 30);
            this.heightUpDown.Maximum = new decimal(new int[] { 4096, 0, 0, 0 });
            this.heightUpDown.Name = "heightUpDown";
            this.heightUpDown.Size = new System.Drawing.Size(62, 20);
            this.setButton.Location = new System.Drawing.Point(12, 62);
            this.setButton.Name = "setButton";
            this.setButton.Size = new System.Drawing.Size(120, 28);
            this.setButton.Text = "Set rectangle";
            this.setButton.Click += new System.EventHandler(this.setButton_Click);
            this.ClientSize = new System.Drawing.Size(300, 102);
            this.Controls.Add(this.setButton);
            this.Controls.Add(this.heightUpDown);
            this.Controls.Add(this.widthUpDown);
            this.Controls.Add(this.rowUpDown);
            this.Controls.Add(this.columnUpDown);
            this.Controls.Add(this.label1);
            this.Name = "SetSignatureRectangleForm";
            this.Text = "Signature rectangle";
            ((System.ComponentModel.ISupportInitialize)(this.columnUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rowUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.widthUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.heightUpDown)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
