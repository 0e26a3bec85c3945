using LanguageExt;
using Sig.CustomExtensions;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class FirmwareVersion
    {
        /// <summary>
        /// Asks the pad (GetVersionNumber); Pad keeps the answer.
        /// </summary>
        internal static Option<TPadResponseVersionNumber> GetFirmwareVersion(Sig.DeviceCom.Pad pad) =>
            HidCommander.SendAndWaitForCommandResponse(pad, new TPadDefaultCommand { Command = (byte)TPadCommand.GetVersionNumber })
                .Filter(r => r.CmdParam == RETVAL.SUCCESS)
                .Bind(r => r.PayLoad.ToStructure2<TPadResponseVersionNumber>());

        /// <summary>
        /// The version the pad has kept.
        /// </summary>
        internal static Option<TPadResponseVersionNumber> GetFirmwareVersion(this Device device) =>
            DeviceEx.FirmwareVersion(device);
    }
}
