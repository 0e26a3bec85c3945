using LanguageExt;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class PenDrawing
    {
        /// <summary>
        /// Some when the pad accepted the command.
        /// </summary>
        static Option<TPadResponseData> SendDrawingCommand(Device device, DrawingShallBe drawing) =>
            HidCommander.SendAndWaitForCommandResponse(device, new TPadDefaultCommand { Command = (byte)TPadCommand.PenDrawing, Parameter = (byte)drawing })
                .Filter(r => LogReturnError(r, drawing == DrawingShallBe.Enabled ? "enabled" : "disabled") == Error.SUCCESS);
    }
}
