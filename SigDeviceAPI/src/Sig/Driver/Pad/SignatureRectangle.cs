using Sig.DeviceAPI;
using Sig.DeviceCom;
using System;


namespace Sig.Driver.Pad
{
    /// <summary>
    ///     Handles the signature rectangle.
    /// </summary>
    internal static class SignatureRectangle
    {
        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        ///     Start setting a signature rectangle based on parameter inputs.
        ///     True if successful, false if not.
        /// </summary>
        /// <param name="XStart">Starting x coordinate.</param>
        /// <param name="YStart">Starting y coordinate.</param>
        /// <param name="width">Width of rectangle.</param>
        /// <param name="height">Height of rectangle.</param>
        /// <param name="extendedMode">Extended mode means that it is assumed that the user has a image buffer outside the device's screen. This image will be included after the signature is encoded. See the method 'Set Extended Image' for further explanation.</param>
        /// <param name="posX">the signature will be positioned at this X coordinate in the image providing that ExtendedMode is set to true. If ExtendedMode is false, then this setting has no effect.</param>
        /// <param name="posY">the signature will be positioned at this Y coordinate in the image providing that ExtendedMode is set to true. If ExtendedMode is false, then this setting has no effect.</param>
        /// <param name="option">Drawing OR-function.</param>
        internal static bool Set(int XStart, int YStart, int width, int height, bool extendedMode, int posX, int posY, SignRectOption option)
        {
            logger.Debug("Setting the signature rectangle {input}",
                new { XStart, YStart, width, height, extendedMode, posX, posY, option });

            // Coordinates and sizes are cut to ushort without a range check, so values that are
            // negative or above 65535 wrap around.
            var cmd = new TPadCommandSignRectangle
            {
                Command = 0x65,
                XStart = (ushort)XStart,
                YStart = (ushort)YStart,
                Width = (ushort)width,
                Height = (ushort)height,
                Color = 0x55555555,
                ExtendedMode = Convert.ToByte(extendedMode),
                xOffSet = (ushort)posX,
                yOffSet = (ushort)posY,
                Options = (byte)option
            };

            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("Device not set.");
                    return false;
                }
                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, HidEndpointID.Default, cmd);
                if (response == null)
                {
                    logger.Error("Setting the signature rectangle failed.");
                    return false;
                }
                var error = (Error)response.Value.CmdParam;

                // Every failure path returns only false, so callers cannot tell a missing device,
                // a missing reply and a pad error apart.
                if (error != Error.SUCCESS)
                {
                    logger.Error("Could not set signature rectangle.");
                    return false;
                }
                return true;
            }
        }
    }
}
