/*
 * Sends backlight commands to the selected pad. Set and Reset change the brightness through a
 * mode-change command whose Mode byte carries the value. Persist sends the EEPROM variant of that
 * command with zero parameters. All three go through ExecuteBrightnessCommand, which holds the
 * shared communication lock, checks for a device and maps the reply's CmdParam byte onto Error.
 */
using NLog;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using com = Sig.DeviceCom.WelrarenComNative;

namespace Sig.Driver.Pad
{
    static class PadBrightness
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        public static Error Set(byte value)
        {
            return ExecuteBrightnessCommand(new TPadCommandChangeMode
            {
                Command = (byte)Sop.CMD_SET_TFT_BACKLIGHT,
                Mode = value,
                ModeParameter = 0
            });
        }

        public static Error Reset()
        {
            // 0 = max brightness
            return Set(0);
        }

        public static Error Persist()
        {
            return ExecuteBrightnessCommand(new TPadCommandChangeMode
            {
                Command = (byte)Sop.CMD_SET_TFT_BACKLIGHT_EEPROM,
                Mode = 0,
                ModeParameter = 0
            });
        }

        /// <summary>
        /// Returns DeviceNotConnected when no device is present and GENERAL_FAILURE when no reply
        /// arrives. Otherwise it returns the device's status byte cast to Error, so SUCCESS depends
        /// entirely on the code the device sends back.
        /// </summary>
        static Error ExecuteBrightnessCommand(TPadCommandChangeMode commandMap)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }
                var responseBrightness = TWelrarenComHIDCommander.SendAndWaitForModeChangeResponse
                    (DevInfo.DeviceHandle, com.WRITE_ENDPOINT, commandMap);
                if (!responseBrightness.HasValue)
                    return Error.GENERAL_FAILURE;
                return (Error) responseBrightness.Value.CmdParam;
            }
        }
    }
}
