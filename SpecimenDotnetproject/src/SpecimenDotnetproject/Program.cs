/*
 * Builds a USB driver, stores it in Form1's static driverInterface before the main form runs, and
 * disposes it in a finally block, so disposal happens even when Run throws.
 */
using System.Windows.Forms;
using Sig.DeviceAPI;
using Sig.DeviceCom;

namespace SpecimenDotnetproject
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // A config.ini beside the executable may choose another transport (TCPIP, ip=, port=).
            var driver = Driver.FromCommunicationType(CommunicationType.USB);
            Form1.driverInterface = driver;
            try
            {
                Application.Run(new Form1());
            }
            finally
            {
                driver?.Dispose();
            }
        }
    }
}
