using LanguageExt;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class ModeSwitch
    {
        /// <summary>
        /// Sends the mode change and waits until the mode state shows the new mode; a mode the pad
        /// is already in is not sent again (CanBeSkipped).
        /// </summary>
        internal static Error ToMode(Device device, PadMode mode, byte modeParameter)
        {
            if (CanBeSkipped(device, mode)) return Error.SUCCESS;
            var error = device.Lock(() =>
                Command.Of(new TPadCommandChangeMode { Command = (byte)TPadCommand.ChangeMode, Mode = (byte)mode, ModeParameter = modeParameter })
                    .Bind(c => HidCommander.SendAndWaitForResponseAndMode(device, c))
                    .Map(r => (Error)r.CmdParam)
                    .IfNone(Error.GENERAL_FAILURE));
            if (error != Error.SUCCESS) logger.Error("Could not switch to mode {mode}: {error}", mode, error);
            return error;
        }
    }
}
