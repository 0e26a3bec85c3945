using Sig.DeviceAPI;
using Sig.DeviceCom;


namespace Sig.Driver.Pad
{
    /// <summary>
    ///     Launch the Sensor Calibration process.
    /// </summary>
    internal static class SensorCalibration
    {
        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        ///     Send a command to initiate the sensor calibration.
        ///     If the calibration is successful, then return a Success code.
        ///     The HID firmware executes some internal processing in order to initiate the sensor calibration and wait
        ///     before using the same command channel to send back the caibration status. Hence we should expect a long delay in getting
        ///     the command response.
        /// </summary>
        public static Error Start()
        {
            // Mode 2 with parameter 0 starts calibration. The reply arrives only after the
            // firmware has finished, so this call blocks for a long time while it holds ComLock.
            var cmd = new TPadCommandChangeMode
            {
                Command = 0x01,
                Mode = 2,
                ModeParameter = 0,
            };

            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }
                // The mode change uses its own response wait, separate from the plain command
                // wait.
                var response = TWelrarenComHIDCommander.SendAndWaitForModeChangeResponse(DevInfo.DeviceHandle, HidEndpointID.Default, cmd);
                if (response == null)
                {
                    return Error.GENERAL_FAILURE;
                }
                var error =  (Error)response.Value.CmdParam;
                if (error != Error.SUCCESS)
                {
                    logger.Error("Could not do the calibration: {error}", new { error, response});
                }
                return error;
            }
        }
    }
 }
