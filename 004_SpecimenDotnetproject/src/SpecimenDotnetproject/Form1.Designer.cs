namespace SpecimenDotnetproject {
    public partial class Form1 : System.Windows.Forms.Form {
        public System.Windows.Forms.OpenFileDialog openFileDialog1;
        public static bool SignrectSet;
        public System.Windows.Forms.ToolStripMenuItem DeviceSearchFilterMenuItem;
        public static Sig.DeviceAPI.IDriver driverInterface;
        public System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
    }
}
