/*
 * Lists every property of the connected device's features and hardware as "name = value" through
 * reflection over the IFeatures and IHardware interfaces.
 */
using System.Windows.Forms;
using Sig.DeviceAPI;

namespace SpecimenDotnetproject
{
    public partial class FeatureListForm : Form
    {
        public FeatureListForm()
        {
            InitializeComponent();
            IDeviceProperties? properties = null;
            // A null DeviceProperties is turned into DeviceNotConnected, so Call shows its usual
            // error box and the list stays empty.
            if (!Form1.Call(d => (properties = d.DeviceProperties) == null ? Error.DeviceNotConnected : Error.SUCCESS))
                return;
            foreach (var (type, value) in new (Type, object)[] { (typeof(IFeatures), properties!.Features), (typeof(IHardware), properties.Hardware) })
                foreach (var property in type.GetProperties())
                    listBox1.Items.Add($"{property.Name} = {property.GetValue(value)}");
        }
    }
}
