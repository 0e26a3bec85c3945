/*
 * Sends the area in which the pad accepts a signature, with its scroll offsets and options, and
 * reports success as a bool.
 */
using System;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class SignatureRectangle
    {
        /// <summary>
        /// Sizes are cut to ushort; the colour is the pad's standard one.
        /// </summary>
        internal static bool Set(Device device, int x, int y, int width, int height, bool extended, int scrollX, int scrollY, SignRectOption option)
        {
            // Logs the arguments before the casts, so the log shows the values as given.
            logger.Debug("Setting the signature rectangle {input}", new { x, y, width, height, extended, scrollX, scrollY, option });
            // Each cast keeps only the low 16 bits, so an x of -1 is sent as 65535 and 70000 as
            // 4464. extended goes as 1 or 0.
            return HidCommander.SendAndGetError(device, new TPadCommandSignRectangle
            {
                Command = (byte)TPadCommand.SignRectangle, XStart = (ushort)x, YStart = (ushort)y, Width = (ushort)width, Height = (ushort)height,
                Color = 0x55555555, ExtendedMode = Convert.ToByte(extended), xOffSet = (ushort)scrollX, yOffSet = (ushort)scrollY, Options = (byte)option
            }) == Error.SUCCESS;
        }
    }
}
