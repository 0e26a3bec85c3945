using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    /// <summary>
    /// Calibration is mode 2; the pad answers when it has finished.
    /// </summary>
    internal static class SensorCalibration
    {
        internal static Error Start(Device device) =>
            Command.Of(new TPadCommandChangeMode { Command = (byte)TPadCommand.ChangeMode, Mode = (byte)PadMode.Calibration })
                .Bind(c => HidCommander.SendAndWaitForResponseAndMode(device, c))
                .Map(r => (Error)r.CmdParam)
                .IfNone(Error.GENERAL_FAILURE);
    }
}
