/*
 * Prepares and sends content for the black-and-white pad. SetSignBackground scales a caller's
 * bitmap to 320×152 and stores a new BWRenderer in the shared State. SendEncodedPixels streams an
 * already encoded byte array into the device frame buffer as bitmap-mode write commands of up to
 * 50 bytes, all under the shared communication lock.
 */
using System;
using System.Drawing;
using NLog;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using static System.Math;
using static Sig.Driver.Pad.State;

namespace Sig.Driver.Pad
{
    internal static class BlackAndWhitePad
    {
        private static object ComLock { get { return State.ComLock; }  }
        private static USBDeviceInfo DevInfo { get { return DeviceState.USBDeviceInfo; } }

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Takes no lock and sends nothing to the device, and it always returns SUCCESS. The
        /// Bitmap(bitmap, width, height) constructor builds a new scaled bitmap, so the renderer
        /// does not hold the caller's instance.
        /// </summary>
        public static Error SetSignBackground(Bitmap bitmap)
        {
            int width = 320;
            int height = 152;
            BwRenderer = new BWRenderer(new Bitmap(bitmap, width, height));
            return Error.SUCCESS;
        }

        /// <summary>
        /// An empty array sends nothing and returns SUCCESS. A missing response gives
        /// GENERAL_FAILURE. The first chunk the device rejects ends the transfer with its error
        /// code, and the chunks before it stay written.
        /// </summary>
        internal static Error SendEncodedPixels(byte[] dataBytes)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                Error err = Error.SUCCESS;
                TPadWriteBitmapDataToFrameBuf FB_INFO_Struct = new TPadWriteBitmapDataToFrameBuf();
                FB_INFO_Struct.Command = (byte) TPadCommand.FrameBufferWrite;
                FB_INFO_Struct.Address = 0;
                FB_INFO_Struct.NumBytes = 0;
                /**
                 * 1 == FB_WriteMode_Bitmap
                 * 0 == FB_WriteMode_Normal */
                FB_INFO_Struct.WriteMode = 1;
                FB_INFO_Struct.Data = new byte[50];

                uint length = (uint) dataBytes.Length;
                // Address and i both advance by 50 for each full chunk, so Address is always the
                // source offset of the current chunk. For 120 bytes the chunks are 50, 50 and 20
                // bytes at offsets 0, 50 and 100.
                for (uint i = 0; i < length; i += FB_INFO_Struct.NumBytes)
                {
                    FB_INFO_Struct.NumBytes = (byte) Min(50, length - i);
                    Array.Copy(dataBytes, FB_INFO_Struct.Address, FB_INFO_Struct.Data, 0, FB_INFO_Struct.NumBytes);
                    var resp = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, FB_INFO_Struct);
                    if (resp == null)
                        return Error.GENERAL_FAILURE;
                    err = (Error) resp.Value.CmdParam;
                    if (err != Error.SUCCESS)
                    {
                        logger.Error("Writing framebuffer data failed: {error}", new { error = err, response = resp});
                        return err;
                    }

                    FB_INFO_Struct.Address += 50;
                }

                return err;
            }
        }
    }
}
