using LanguageExt;
using NLog;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    /// <summary>
    /// The hard reset: the pad restarts on the command and sends no reply.
    /// </summary>
    static class PadReset
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static Error Start(Device device)
        {
            var sent = Command.Of(new TPadCommandChangeMode { Command = (byte)TPadCommand.SoftRestart }).Map(device.SetFeature).IfNone(false);
            if (!sent) logger.Error("The restart command was not sent.");
            return sent ? Error.SUCCESS : Error.GENERAL_FAILURE;
        }
    }
}
