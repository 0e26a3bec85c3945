namespace SpecimenDotnetproject {
    public partial class FeatureListForm : System.Windows.Forms.Form {
        private System.Windows.Forms.ListBox listBox1;

        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            this.listBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox1.Name = "listBox1";
            this.ClientSize = new System.Drawing.Size(360, 420);
            this.Controls.Add(this.listBox1);
            this.Name = "FeatureListForm";
            this.Text = "Features and hardware";
            this.ResumeLayout(false);
        }
    }
}
