using System.Net;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceCom;
using Sig.Stubs;
using Xunit;

namespace Sig.Tests.DeviceCom
{
    public class PadHostTests
    {
        [Fact]
        public void A_remote_pad_answers_identity_firmware_features_and_mode_state()
        {
            var port = Sig.Tests.Driver.PadHostFixture.FreePort();
            using var host = PadHost.Start(port, "colour", serial: "SN4711");
            var wrapper = new TCPWrapper { IPAddr = "127.0.0.1", PortNo = port.ToString() };
            Assert.True(wrapper.Initialize());
            try
            {
                var pad = Assert.Single(wrapper.GetRemoteUsbDevices());
                Assert.Equal((0x22C9, 0x0D01, "SN4711"), (pad.VendorId().IfNone(0), pad.ProductId().IfNone(0), pad.SerialNumber().IfNone("")));
                Assert.Equal(6u, pad.FirmwareVersion().Map(v => v.Major).IfNone(0));
                Assert.Equal(1, pad.QueryVersion(FeatureId.COLOR_DEVICE_SUPPORT).IfNone(0));
                Assert.Equal((byte)PadMode.CustomerLogo, HidCommander.GetPadStatus(pad).Map(s => s.Mode).IfNone(0xFF));
                Assert.True(pad.IsSspMessagingSupported().IfNone(false));
                Assert.Equal(3u, pad.ComponentIndex(TComponentType.CT_SIGNPAD).IfNone(0));

                var toConfiguration = Command.Of(new TPadCommandChangeMode { Command = 1, Mode = 7, ModeParameter = 1 })
                    .Bind(c => HidCommander.SendAndWaitForResponseAndMode(pad, c));
                Assert.Equal(0, toConfiguration.Map(r => r.CmdParam).IfNone(0xFF));
                Assert.Equal((byte)PadMode.Configuration, HidCommander.GetPadStatus(pad).Map(s => s.Mode).IfNone(0xFF));

                // Refusals: no encrypted AES key before a preliminary hash, no unknown variable.
                Assert.Equal(-1, new WelrarenComBinaryReader(pad, true, 1).ReadData(0));
                Assert.True(TWelrarenComSSPCommander.GetConfigurationVariable(pad, 1, "no.such.variable").IsNone);
            }
            finally
            {
                wrapper.DeinitializeTCP();
            }
        }

    }
}
