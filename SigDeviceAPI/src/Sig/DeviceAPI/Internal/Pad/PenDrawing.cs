/*
 * Turns pen drawing on the pad on or off through SendDrawingCommand, which maps a Some result to
 * SUCCESS and None to GENERAL_FAILURE.
 */
using LanguageExt;
using NLog;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class PenDrawing
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        enum DrawingShallBe : byte
        {
            Disabled = 0,
            Enabled = 1
        }

        internal static Error Enable(Device devInfo) => SendDrawingCommand(devInfo, DrawingShallBe.Enabled).Match(_ => Error.SUCCESS, Error.GENERAL_FAILURE);
        internal static Error Disable(Device device) => SendDrawingCommand(device, DrawingShallBe.Disabled).Match(_ => Error.SUCCESS, Error.GENERAL_FAILURE);

        static Error LogReturnError(TPadResponseData? response, string word)
        {
            // When there is no response, the code falls back to 43. Any code other than SUCCESS is
            // logged together with the word that describes the action.
            Error error = (Error)(response?.CmdParam ?? 43);
            if (error != Error.SUCCESS)
                logger.Error("Drawing could not be {word}. Error = {error}", word, error);
            return error;
        }

    }
}
