/*
 * Drives the device driver against a PadHostFixture, used through its driver, port and host. The
 * tests cover creating a driver from a config file, device search through its dialog, and reading
 * back properties. They also cover signature mode, admin-key locking, file transfer, and calls
 * refused before a pad is selected. Each test disposes its fixture through using.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Sig.DeviceAPI;
using Sig.DeviceAPI.Helper;
using Sig.DeviceAPI.Internal;
using Sig.DeviceCom;
using Xunit;

namespace Sig.Tests.Driver
{
    public class JobsDeviceTests
    {
        [Fact]
        public void A_driver_made_from_the_config_ini_beside_the_program_reaches_the_pad_it_names()
        {
            using var pad = new PadHostFixture();
            pad.Driver.Dispose();
            var config = AppDomain.CurrentDomain.BaseDirectory + "config.ini";
            // The file names TCPIP with the fixture's port while the driver below asks for USB,
            // and the test expects the pad to be found anyway, so the config file decides.
            File.WriteAllLines(config, new[] { "commtype=TCPIP", "ip=127.0.0.1", $"port={pad.Port}" });
            try
            {
                using var driver = Sig.DeviceAPI.Driver.FromCommunicationType(CommunicationType.USB);
                Assert.Equal(Error.SUCCESS, driver.EnumerateDevices(out var names, out var count));
                Assert.Equal(1, count);
                Assert.Equal(Error.SUCCESS, driver.SetDevice(names[0]));
            }
            finally
            {
                // Deleting the file in finally keeps it from affecting drivers created in later
                // tests.
                File.Delete(config);
            }
        }

        [Fact]
        public void DeviceSearch_selects_the_pad_picked_in_its_dialog_and_the_driver_notices_when_PadHost_stops()
        {
            using var pad = new PadHostFixture("colour");
            pad.Driver.SetLanguage("German");
            string? title = null;
            // A Forms timer ticks only while a message loop runs on this thread. The test relies
            // on the dialog opened by DeviceSearch running one, and the handler closes that dialog
            // by clicking its accept button.
            using var answer = new System.Windows.Forms.Timer { Interval = 100, Enabled = true };
            answer.Tick += (_, _) =>
            {
                // ToList copies the open forms first, since clicking can close a form and change
                // Application.OpenForms while it is being walked.
                foreach (var listing in Application.OpenForms.OfType<Listing>().ToList())
                {
                    title = listing.Text;
                    ((Button)listing.AcceptButton).PerformClick();
                }
            };

            Assert.Equal(Error.SUCCESS, pad.Driver.DeviceSearch(out var names, 1));
            // The German title shows that SetLanguage reached the dialog.
            Assert.Equal("Unterschriftenpad auswählen", title);
            Assert.True(pad.Driver.IsColorPad());
            Assert.Equal(Error.SUCCESS, pad.Driver.CheckConnectedDevice(names.Single(), out var connected));
            Assert.True(connected);

            var gone = new ManualResetEventSlim();
            // Disposing the host must raise Disconnect within 5 seconds, after which the pad is
            // reported as not connected.
            pad.Driver.Disconnect += gone.Set;
            pad.Host.Dispose();
            Assert.True(gone.Wait(5000));
            pad.Driver.CheckConnectedDevice(names.Single(), out connected);
            Assert.False(connected);
        }

        [Fact]
        public void The_pad_properties_read_back_what_was_set_on_the_colour_pad()
        {
            using var pad = new PadHostFixture("colour");
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            var properties = pad.Driver.DeviceProperties;
            properties.Status.DisplayOrientation = DisplayOrientation.DEG_90;
            properties.Status.Brightness = 5;
            properties.ConfigVar.Brightness = "7";

            Assert.Equal(DisplayOrientation.DEG_90, properties.Status.DisplayOrientation);
            Assert.Equal(5, properties.Status.Brightness);
            Assert.Equal("7", properties.ConfigVar.Brightness);
            Assert.True(pad.Driver.IsColorPad());
            // EndsWith takes the expected part first, so the pad name must end with the serial
            // number.
            Assert.EndsWith(properties.Hardware.SerialNumber, pad.PadName());
            Assert.Equal(properties.Hardware.SerialNumber, HardwareInfo.Retrieve().SerialNumber);
            Assert.Null(HardwareInfo.Retrieve("no such pad", pad.Driver));
            // GetDisplaySize is expected to return height first, then width.
            Assert.Equal((properties.Hardware.DisplayHeight, properties.Hardware.DisplayWidth), DisplayHelper.GetDisplaySize(pad.Driver));
            Assert.Equal(2048, properties.GetCryptoIds().Single().PadCertLength_bit);
        }

        [Fact]
        public void Signature_mode_is_entered_without_a_signing_rectangle_and_no_native_library_is_loaded()
        {
            using var pad = new PadHostFixture("grey");
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            var wrapper = new TCPWrapper { PortNo = pad.Port.ToString() };
            Assert.True(wrapper.Initialize());

            // The pad is reached through the TCP wrapper on the fixture's port. The last assert
            // checks that the native library wrapper stays uninitialised.
            Assert.Equal(Error.SUCCESS, SignatureDevice.EnterSignatureMode(wrapper.GetRemoteUsbDevices().Single(), PadMode.Signature));
            Assert.Equal(DeviceMode.StandardSign, pad.Driver.DeviceProperties.Status.Mode);
            Assert.False(WelrarenComAssembleyWrapper.IsInitialized());
        }

        [Fact]
        public void A_locked_pad_refuses_calibration_until_the_right_admin_key_unlocks_it_and_a_reset_leaves_configuration()
        {
            using var pad = new PadHostFixture("colour", adminKey: "4711");
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            // Status is fetched once, and the later mode asserts rely on it reflecting changes
            // made afterwards.
            var status = pad.Driver.DeviceProperties.Status;

            Assert.Equal(Error.PAD_IS_LOCKED, pad.Driver.CalibrateSensor());
            Assert.Equal(Error.WRONG_ADMINKEY, pad.Driver.UnlockDevice("0815"));
            Assert.Equal(Error.SUCCESS, pad.Driver.UnlockDevice("4711"));
            Assert.Equal(Error.SUCCESS, pad.Driver.CalibrateSensor());
            Assert.Equal(DeviceMode.Calibrate, status.Mode);
            Assert.Equal(Error.SUCCESS, pad.Driver.SetCustomerLogoMode());
            Assert.Equal(DeviceMode.CustomerLogo, status.Mode);
            Assert.Equal(Error.SUCCESS, pad.Driver.ClearLcd());
            // Both the default and the soft reset are checked. Each needs a fresh unlock, which
            // puts the pad in Configuration, and each returns it to CustomerLogo.
            foreach (var reset in new Func<Error>[] { pad.Driver.ResetDevice, () => pad.Driver.ResetDevice(ResetStrategy.Soft) })
            {
                Assert.Equal(Error.SUCCESS, pad.Driver.UnlockDevice("4711"));
                Assert.Equal(DeviceMode.Configuration, status.Mode);
                Assert.Equal(Error.SUCCESS, reset());
                Assert.Equal(DeviceMode.CustomerLogo, status.Mode);
            }
        }

        [Fact]
        public void A_file_copied_to_the_pad_renamed_and_copied_back_keeps_its_bytes_and_is_gone_once_deleted()
        {
            using var pad = new PadHostFixture();
            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            var bytes = new byte[3000];
            // A fixed seed gives the same 3000 bytes on every run.
            new Random(5).NextBytes(bytes);
            var local = Path.GetTempFileName();
            File.WriteAllBytes(local, bytes);

            Assert.Equal(Error.SUCCESS, pad.Driver.CopyFileToDevice(local, "a.bin"));
            Assert.Equal(Error.SUCCESS, pad.Driver.RenameFileOnPad("a.bin", "b.bin"));
            pad.Driver.GetFileInfo(out var files);
            // The listing must hold only the renamed file, at its full size.
            Assert.Equal(("b.bin", 3000), files.Select(f => (f.Name, f.Size)).Single());
            Assert.Equal(Error.SUCCESS, pad.Driver.CopyFileFromDevice("b.bin", local + ".back"));
            Assert.Equal(bytes, File.ReadAllBytes(local + ".back"));
            Assert.Equal(Error.SUCCESS, pad.Driver.DeleteFileFromPad("b.bin"));
            pad.Driver.GetFileInfo(out files);
            Assert.Empty(files);
        }

        [Fact]
        public void Without_a_selected_pad_with_an_unknown_pad_name_or_a_missing_local_file_nothing_reaches_the_pad()
        {
            using var pad = new PadHostFixture();
            Assert.Equal(Error.DeviceNotConnected, pad.Driver.CalibrateSensor());
            // Appending a 0 gives a name the fixture does not serve, so selection fails and no
            // properties are set.
            Assert.Equal(Error.DeviceNotConnected, pad.Driver.SetDevice(pad.PadName() + "0"));
            Assert.Null(pad.Driver.DeviceProperties);

            Assert.Equal(Error.SUCCESS, pad.Driver.SetDevice(pad.PadName()));
            // A missing local file is reported as ExceptionCaught, and the pad's file list stays
            // empty.
            Assert.Equal(Error.ExceptionCaught, pad.Driver.CopyFileToDevice(Path.GetTempFileName() + ".missing", "c.bin"));
            pad.Driver.GetFileInfo(out var files);
            Assert.Empty(files);
        }
    }
}
