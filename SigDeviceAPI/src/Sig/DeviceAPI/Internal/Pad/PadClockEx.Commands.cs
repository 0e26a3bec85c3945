/*
 * Reads the pad clock and keeps the pad's own failure code, instead of flattening it into an
 * Option.
 */
using LanguageExt;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static partial class PadClockEx
    {
        /// <summary>
        /// No reply becomes GENERAL_FAILURE. A reply whose result is not SUCCESS becomes Left,
        /// carrying that result as an Error.
        /// </summary>
        static Either<Error, TPadResponseData> ReadPadClock(Device device) =>
            HidCommander.SendAndWaitForCommandResponse(device, new TPadDefaultCommand { Command = (byte)TPadCommand.GetClock })
                .ToEither(Error.GENERAL_FAILURE)
                .Bind(r => r.CmdParam == RETVAL.SUCCESS ? LanguageExt.Prelude.Right<Error, TPadResponseData>(r) : LanguageExt.Prelude.Left<Error, TPadResponseData>((Error)r.CmdParam));
    }
}
