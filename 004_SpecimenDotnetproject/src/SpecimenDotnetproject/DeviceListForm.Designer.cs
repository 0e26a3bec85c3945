namespace SpecimenDotnetproject {
    public partial class DeviceListForm : System.Windows.Forms.Form {
        public static Sig.DeviceAPI.FilterDeviceKind devfilter;
        public System.Windows.Forms.ListBox listBox1;
    }
}
