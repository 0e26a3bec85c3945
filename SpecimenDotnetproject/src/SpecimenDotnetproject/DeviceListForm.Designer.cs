namespace SpecimenDotnetproject {
    public partial class DeviceListForm : System.Windows.Forms.Form {
        public static Sig.DeviceAPI.FilterDeviceKind devfilter;
        public System.Windows.Forms.ListBox listBox1;

        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox1.Name = "listBox1";
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged);
            this.ClientSize = new System.Drawing.Size(360, 200);
            this.Controls.Add(this.listBox1);
            this.Name = "DeviceListForm";
            this.Text = "Devices";
            this.ResumeLayout(false);
        }
    }
}
