/*
 * Asks the selected pad to restart by sending CMD_SOFT_RESTART as a mode-change command with zero
 * parameters.
 */
using NLog;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using com = Sig.DeviceCom.WelrarenComNative;

namespace Sig.Driver.Pad
{
    static class PadReset
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        internal static Error Start()
        {
            var cmd = new TPadCommandChangeMode
            {
                Command = (byte) Sop.CMD_SOFT_RESTART,
                Mode = 0,
                ModeParameter = 0,
            };

            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                // Uses Send instead of a send-and-wait call, so no device reply is read and
                // SUCCESS reflects only Send's result. A false return falls through to
                // GENERAL_FAILURE after the lock is released.
                if (TWelrarenComHIDCommander.Send(DevInfo.DeviceHandle,
                    com.WRITE_ENDPOINT, cmd))
                    return Error.SUCCESS;
            }

            logger.Error("Something didn't work.");
            return Error.GENERAL_FAILURE;
        }
    }
}
