namespace SpecimenDotnetproject {
    public partial class PadFileOperationForm : System.Windows.Forms.Form {
        private System.Windows.Forms.ListBox listBox1;
        private System.Windows.Forms.TextBox nameTextBox;
        private System.Windows.Forms.Button toPadButton;
        private System.Windows.Forms.Button fromPadButton;
        private System.Windows.Forms.Button renameButton;
        private System.Windows.Forms.Button deleteButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;

        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.nameTextBox = new System.Windows.Forms.TextBox();
            this.toPadButton = new System.Windows.Forms.Button();
            this.fromPadButton = new System.Windows.Forms.Button();
            this.renameButton = new System.Windows.Forms.Button();
            this.deleteButton = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.SuspendLayout();
            this.listBox1.Location = new System.Drawing.Point(12, 12);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(250, 160);
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.nameTextBox.Location = new System.Drawing.Point(12, 180);
            this.nameTextBox.Name = "nameTextBox";
            this.nameTextBox.Size = new System.Drawing.Size(250, 20);
            this.toPadButton.Location = new System.Drawing.Point(274, 12);
            this.toPadButton.Name = "toPadButton";
            this.toPadButton.Size = new System.Drawing.Size(110, 28);
            this.toPadButton.Text = "Copy to pad...";
            this.toPadButton.Click += new System.EventHandler(this.toPadButton_Click);
            this.fromPadButton.Location = new System.Drawing.Point(274, 46);
            this.fromPadButton.Name = "fromPadButton";
            this.fromPadButton.Size = new System.Drawing.Size(110, 28);
            this.fromPadButton.Text = "Copy from pad...";
            this.fromPadButton.Click += new System.EventHandler(this.fromPadButton_Click);
            this.renameButton.Location = new System.Drawing.Point(274, 176);
            this.renameButton.Name = "renameButton";
            this.renameButton.Size = new System.Drawing.Size(110, 28);
            this.renameButton.Text = "Rename to";
            this.renameButton.Click += new System.EventHandler(this.renameButton_Click);
            this.deleteButton.Location = new System.Drawing.Point(274, 80);
            this.deleteButton.Name = "deleteButton";
            this.deleteButton.Size = new System.Drawing.Size(110, 28);
            this.deleteButton.Text = "Delete";
            this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
            this.ClientSize = new System.Drawing.Size(396, 214);
            this.Controls.Add(this.deleteButton);
            this.Controls.Add(this.renameButton);
            this.Controls.Add(this.fromPadButton);
            this.Controls.Add(this.toPadButton);
            this.Controls.Add(this.nameTextBox);
            this.Controls.Add(this.listBox1);
            this.Name = "PadFileOperationForm";
            this.Text = "Pad files";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
