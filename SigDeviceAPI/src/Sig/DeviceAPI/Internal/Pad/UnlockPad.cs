/*
 * Sends an unlock command carrying a key to the connected pad and returns the pad's reply as an
 * Error.
 */
using NLog;
using Sig.CustomExtensions;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad;

internal static class UnlockPad
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();
    
    private static object ComLock => State.ComLock;
    private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;
    
    public static Error Start(string key)
    {
        var cmd = new TPadCommandUnlockPad
        {
            Command = 40,
            Reserved1 = 0, Reserved2 = 0, Reserved3 = 0,
            keylen = (ushort)key.Length,
            key = key.ToAscii(32)
        };

        // The connection check, send and reply read all happen under the shared lock, so other
        // callers using ComLock cannot interleave commands.
        lock (ComLock)
        {
            if (DevInfo == null)
            {
                return Error.DeviceNotConnected;
            }
            var resp = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0u, cmd);
            // A null response is reported as GENERAL_FAILURE.
            if (resp is null)
            {
                return Error.GENERAL_FAILURE;
            }

            // The reply's CmdParam is cast directly to Error to give the result code.
            var err = (Error)resp.Value.CmdParam;

            if (err != Error.NoError)
            {
                logger.Error("Could not unlock pad: {error}", new { error = err, resp });
            }

            return err;
        }
    }
}
