/*
 * Controls and queries the pad's display. Set sends a rotation command, GetOrientation reads the
 * rotation from the pad status, and the Size region requests bitmap parameters and derives a Size
 * or a width-height text from them. Device commands run under the shared lock, and their CmdParam
 * byte is read as the Error result. QueryBitmapParameter releases the lock before it checks and
 * parses the reply.
 */
using System;
using System.Drawing;

using NLog;

using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using com = Sig.DeviceCom.WelrarenComNative;

namespace Sig.Driver.Pad
{
    static class PadDisplay
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// The orientation enum value is sent as the raw parameter byte.
        /// </summary>
        internal static Error Set(DisplayOrientation orientation)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                var cmd = new TPadDefaultCommand
                {
                    Command = (byte) Sop.CMD_SET_TFT_USB_ROTATED,
                    Parameter = (byte) orientation
                };

                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse
                    (DevInfo.DeviceHandle, com.WRITE_ENDPOINT, cmd);
                if (!response.HasValue)
                    return Error.GENERAL_FAILURE;

                var error = (Error) response.Value.CmdParam;
                if (error != Error.SUCCESS)
                    logger.Error("Could not set display orientation: {error}", new {error, response});
                return error;
            }
        }

        #region Size

        /// <summary>
        /// ToStructure maps the payload bytes onto the struct; any exception it throws is logged
        /// and turned into null.
        /// </summary>
        static TPadResponseBitmapParam? ParseBitmapParameter(TPadResponseData response)
        {
            try
            {
                return response.PayLoad.ToStructure<TPadResponseBitmapParam>();
            }
            catch (Exception exc)
            {
                logger.Error(exc, "Could not parse the bitmap parameter.");
                return null;
            }
        }

        /// <summary>
        /// Returns DeviceNotConnected when no device is present and GENERAL_FAILURE for a missing
        /// reply or an unparsable payload. A non-success status returns the device error; otherwise
        /// it returns SUCCESS with the parameters.
        /// </summary>
        internal static (Error, TPadResponseBitmapParam?) QueryBitmapParameter()
        {
            var cmd = new TPadDefaultCommand
            {
                Command = (byte) Sop.GET_TFT_BITMAP_PARAMETERS,
            };
            var error = Error.SUCCESS;

            TPadResponseData? response;
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return (Error.DeviceNotConnected, null);
                }

                response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse
                    (DevInfo.DeviceHandle, com.WRITE_ENDPOINT, cmd);
            }

            if (!response.HasValue)
                return (Error.GENERAL_FAILURE, null);

            error = (Error) response.Value.CmdParam;
            if (error != Error.SUCCESS)
            {
                logger.Error("Error: {error}", new {error, response});
                return (error, null);
            }

            var padResponseBitmapParam = ParseBitmapParameter(response.Value);
            if (!padResponseBitmapParam.HasValue)
                return (Error.GENERAL_FAILURE, null);

            return (Error.SUCCESS, padResponseBitmapParam);
        }

        /// <summary>
        /// Builds the size from the bitmap Width and Height, not from the LCD values.
        /// </summary>
        internal static (Error, Size?) QueryBitmapSize()
        {
            var (error, response) = QueryBitmapParameter();
            if (error != Error.SUCCESS || !response.HasValue)
                return (error, null);

            return (error, new Size(response.Value.Width, response.Value.Height));
        }

        internal static Error GetSizeText(out string text)
        {
            var (error, bitmapParameter) = QueryBitmapParameter();
            if (error != Error.SUCCESS || !bitmapParameter.HasValue)
            {
                text = string.Empty;
                return error;
            }

            var parm = bitmapParameter.Value;
            var width = parm.Width;
            var height = parm.Height;
            var widthLCD = parm.WidthLCD;
            var heightLCD = parm.HeightLCD;

            // for unintentional rotations, it is better to use the larger values 
            var size1 = Math.Max(width, widthLCD);
            var size2 = Math.Max(height, heightLCD);
            // With Width 320, Height 240, WidthLCD 240 and HeightLCD 320, the text becomes
            // 320-320. On failure the out text is empty and the error is returned.
            text = $"{size1}-{size2}";
            return error;
        }

        #endregion

        /// <summary>
        /// Casts the status Rotated byte to DisplayOrientation, so values outside the enum pass
        /// through as they are. DEG_UNKNOWN marks a missing device or a missing status reply.
        /// </summary>
        internal static DisplayOrientation GetOrientation()
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return DisplayOrientation.DEG_UNKNOWN;
                }

                var response = TWelrarenComHIDCommander.GetPadStatus(DevInfo.DeviceHandle, com.WRITE_ENDPOINT);
                if (!response.HasValue)
                {
                    logger.Error("Failed to query for the orientation.");
                    return DisplayOrientation.DEG_UNKNOWN;
                }

                return (DisplayOrientation) response.Value.Rotated;
            }
        }
    }
}
