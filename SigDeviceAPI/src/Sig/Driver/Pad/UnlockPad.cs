/*
 * Sends an unlock command carrying a key to the connected pad and returns the device's answer as
 * an Error.
 */
using Sig.DeviceAPI;
using NLog;
using Sig.CustomExtensions;
using Sig.DeviceCom;

namespace Sig.Driver.Pad
{
    internal static class UnlockPad
    {
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private static object ComLock => State.ComLock;

        private static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;

        public static Error Start(string key)
        {
            // keylen records the string's character count, while the key field gets the
            // ToAscii(32) conversion of the same string.
            var param = new TPadCommandUnlockPad
            {
                Command = 40,
                Reserved1 = 0,
                Reserved2 = 0,
                Reserved3 = 0,
                keylen = (ushort)key.Length,
                key = key.ToAscii(32),
            };
            // Both the connection check and the command-response exchange run under State.ComLock,
            // serialising them with other code that takes that lock.
            lock (ComLock)
            {
                if ( DevInfo == null)
                {
                    return Error.DeviceNotConnected;
                }
                var reportBuffer = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, param);
                if (!reportBuffer.HasValue) return Error.GENERAL_FAILURE;
                // The response's CmdParam is read directly as an Error; SUCCESS is returned as is,
                // and any other value is logged with the raw response before being returned.
                var error = (Error)reportBuffer.Value.CmdParam;
                if (error != Error.SUCCESS)
                {
                    logger.Error("Could not unlock pad: {error}", new { error, reportBuffer });
                }
                return error;
            }
        }
    }
}
