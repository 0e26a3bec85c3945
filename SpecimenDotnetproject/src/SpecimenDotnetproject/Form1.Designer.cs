namespace SpecimenDotnetproject {
    public partial class Form1 : System.Windows.Forms.Form {
        public System.Windows.Forms.OpenFileDialog openFileDialog1;
        public static bool SignrectSet;
        public System.Windows.Forms.ToolStripMenuItem DeviceSearchFilterMenuItem;
        public static Sig.DeviceAPI.IDriver driverInterface;
        public System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem buttonConfigMenuItem;
        private System.Windows.Forms.ToolStripMenuItem featuresMenuItem;
        private System.Windows.Forms.ToolStripMenuItem padFilesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem promoScreenMenuItem;
        private System.Windows.Forms.ToolStripMenuItem signRectMenuItem;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Button showImageButton;
        private System.Windows.Forms.Button saveImageButton;
        private System.Windows.Forms.Button backgroundButton;
        private System.Windows.Forms.Button bioDataButton;
        private System.Windows.Forms.Button notaryInfoButton;
        private System.Windows.Forms.PictureBox pictureBox1;

        private void InitializeComponent()
        {
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.DeviceSearchFilterMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonConfigMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.featuresMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.padFilesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.promoScreenMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.signRectMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.startButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.showImageButton = new System.Windows.Forms.Button();
            this.saveImageButton = new System.Windows.Forms.Button();
            this.backgroundButton = new System.Windows.Forms.Button();
            this.bioDataButton = new System.Windows.Forms.Button();
            this.notaryInfoButton = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            this.openFileDialog1.Filter = "Images|*.bmp;*.png;*.jpg|All files|*.*";
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.DeviceSearchFilterMenuItem,
            this.buttonConfigMenuItem,
            this.featuresMenuItem,
            this.padFilesMenuItem,
            this.promoScreenMenuItem,
            this.signRectMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(680, 24);
            this.DeviceSearchFilterMenuItem.Name = "DeviceSearchFilterMenuItem";
            this.DeviceSearchFilterMenuItem.Text = "Devices";
            this.buttonConfigMenuItem.Name = "buttonConfigMenuItem";
            this.buttonConfigMenuItem.Text = "Buttons";
            this.buttonConfigMenuItem.Click += new System.EventHandler(this.buttonConfigMenuItem_Click);
            this.featuresMenuItem.Name = "featuresMenuItem";
            this.featuresMenuItem.Text = "Features";
            this.featuresMenuItem.Click += new System.EventHandler(this.featuresMenuItem_Click);
            this.padFilesMenuItem.Name = "padFilesMenuItem";
            this.padFilesMenuItem.Text = "Pad files";
            this.padFilesMenuItem.Click += new System.EventHandler(this.padFilesMenuItem_Click);
            this.promoScreenMenuItem.Name = "promoScreenMenuItem";
            this.promoScreenMenuItem.Text = "Promo screens";
            this.promoScreenMenuItem.Click += new System.EventHandler(this.promoScreenMenuItem_Click);
            this.signRectMenuItem.Name = "signRectMenuItem";
            this.signRectMenuItem.Text = "Signature rectangle";
            this.signRectMenuItem.Click += new System.EventHandler(this.signRectMenuItem_Click);
            this.startButton.Location = new System.Drawing.Point(12, 36);
            this.startButton.Name = "startButton";
            this.startButton.Size = new System.Drawing.Size(130, 28);
            this.startButton.Text = "Start signing";
            this.startButton.Click += new System.EventHandler(this.startButton_Click);
            this.stopButton.Location = new System.Drawing.Point(12, 70);
            this.stopButton.Name = "stopButton";
            this.stopButton.Size = new System.Drawing.Size(130, 28);
            this.stopButton.Text = "Stop signing";
            this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
            this.showImageButton.Location = new System.Drawing.Point(12, 104);
            this.showImageButton.Name = "showImageButton";
            this.showImageButton.Size = new System.Drawing.Size(130, 28);
            this.showImageButton.Text = "Show signature";
            this.showImageButton.Click += new System.EventHandler(this.showImageButton_Click);
            this.saveImageButton.Location = new System.Drawing.Point(12, 138);
            this.saveImageButton.Name = "saveImageButton";
            this.saveImageButton.Size = new System.Drawing.Size(130, 28);
            this.saveImageButton.Text = "Save signature...";
            this.saveImageButton.Click += new System.EventHandler(this.saveImageButton_Click);
            this.backgroundButton.Location = new System.Drawing.Point(12, 172);
            this.backgroundButton.Name = "backgroundButton";
            this.backgroundButton.Size = new System.Drawing.Size(130, 28);
            this.backgroundButton.Text = "Sign background...";
            this.backgroundButton.Click += new System.EventHandler(this.backgroundButton_Click);
            this.bioDataButton.Location = new System.Drawing.Point(12, 206);
            this.bioDataButton.Name = "bioDataButton";
            this.bioDataButton.Size = new System.Drawing.Size(130, 28);
            this.bioDataButton.Text = "Biometric data";
            this.bioDataButton.Click += new System.EventHandler(this.bioDataButton_Click);
            this.notaryInfoButton.Location = new System.Drawing.Point(12, 240);
            this.notaryInfoButton.Name = "notaryInfoButton";
            this.notaryInfoButton.Size = new System.Drawing.Size(130, 28);
            this.notaryInfoButton.Text = "Notary info";
            this.notaryInfoButton.Click += new System.EventHandler(this.notaryInfoButton_Click);
            this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox1.Location = new System.Drawing.Point(154, 36);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(514, 232);
            this.ClientSize = new System.Drawing.Size(680, 281);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.notaryInfoButton);
            this.Controls.Add(this.bioDataButton);
            this.Controls.Add(this.backgroundButton);
            this.Controls.Add(this.saveImageButton);
            this.Controls.Add(this.showImageButton);
            this.Controls.Add(this.stopButton);
            this.Controls.Add(this.startButton);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.Text = "Specimen";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
