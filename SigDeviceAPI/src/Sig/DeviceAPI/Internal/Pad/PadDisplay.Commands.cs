/*
 * Queries the pad's bitmap parameters and sets the display orientation, each with one HID command.
 */
using LanguageExt;
using Sig.CustomExtensions;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static partial class PadDisplay
    {
        /// <summary>
        /// No reply, a non-success result and an unparsable payload all become GENERAL_FAILURE, so
        /// the pad's own code is lost here.
        /// </summary>
        static Either<Error, TPadResponseBitmapParam> QueryBitmapParameter(Device device) =>
            HidCommander.SendAndWaitForCommandResponse(device, new TPadDefaultCommand { Command = (byte)TPadCommand.GetBitmapParameters })
                .Filter(r => r.CmdParam == RETVAL.SUCCESS)
                .Bind(r => r.PayLoad.ToStructure2<TPadResponseBitmapParam>())
                .ToEither(Error.GENERAL_FAILURE);

        /// <summary>
        /// The orientation travels in the Parameter byte of the default command.
        /// </summary>
        internal static Error SetOrientation(this Device device, DisplayOrientation orientation) =>
            HidCommander.SendAndGetError(device, new TPadDefaultCommand { Command = (byte)TPadCommand.SetOrientation, Parameter = (byte)orientation });
    }
}
