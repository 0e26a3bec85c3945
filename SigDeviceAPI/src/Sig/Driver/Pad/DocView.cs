/*
 * Shows a bitmap in the pad's scaled image viewer. ShowDoc rotates the bitmap for the display
 * orientation, frees device memory and queries how much is free. It then has the SOI16Unsafe codec
 * resize the bitmap to fit, encodes it, writes it to device RAM and asks the device to reload it
 * under a resource name. ShowDocAndSwitchMode adds the page number string, the mode switch and a
 * new button listener around that. All device traffic runs under the shared State.ComLock, and
 * nested locks on the same thread are allowed because Monitor is reentrant.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using LanguageExt;
using NLog;
using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using Sig.Driver.Helper;
using Sig.Driver.RLE;
using static Sig.DeviceAPI.Error;
using static Sig.DeviceCom.TPadCommand;

namespace Sig.Driver.Pad
{
    internal static class DocView
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const int MAX_ALLOWED_CMD_STRING_LENGTH = 20;
        private const int Ki = 1024;
        private static object ComLock { get { return State.ComLock; } }
        private static USBDeviceInfo DevInfo { get { return DeviceState.USBDeviceInfo; } }

        /// <summary>
        /// Takes no lock of its own and ignores the response. ShowDocAndSwitchMode calls it while
        /// holding ComLock.
        /// </summary>
        private static void SwitchMode()
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. EnumerateDevices, SetDevice.");
                return;
            }
            var modeChange = new TPadCommandChangeMode
            {
                Command = (byte) ChangeMode,
                Mode = (byte) PadMode.ScaledImageViewer,
                ModeParameter = 0,
            };
            TWelrarenComHIDCommander.SendAndWaitForModeChangeResponse(DevInfo.DeviceHandle, modeChange);
        }

        /// <summary>
        /// Reuses the TPadCommandFileDelete layout to carry the text, after ToAsciiMax20, in its
        /// ResourceName field. Returns true whenever a device is selected, whatever the device
        /// answers.
        /// </summary>
        internal static bool SetDocViewPageNumStr(String PageNum)
        {
			if (DevInfo == null)
			{
				logger.Error("No device selected. EnumerateDevices, SetDevice.");
				return false;
			}

            TPadCommandFileDelete modeChange = default;
            modeChange.Command = (byte)SetPageString;
            modeChange.ResourceName = PageNum.ToAsciiMax20();

            lock (ComLock)
            {
                TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, modeChange);
            }
            return true;
        }

        /// <summary>
        /// Rotates in place, so the caller's bitmap changes. DEG_90 rotates it 270° clockwise and
        /// DEG_270 rotates it 90°; any other orientation leaves it unchanged.
        /// </summary>
        internal static void RotateBitmap(Bitmap bitmap, DisplayOrientation orientation)
        {
            switch (orientation)
            {
                case DisplayOrientation.DEG_90:
                    bitmap.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    break;
                case DisplayOrientation.DEG_270:
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);
                    break;
            }
        }

        /// <summary>
        /// Sizes are logged in KiB by integer division, so 1500 bytes shows as 1.
        /// </summary>
        private static void CalculateAndLogMemSize(Codec codec, Bitmap bitmap, DisplayOrientation orientation)
        {
            long minSize = codec.CalculateDecodedLength(bitmap);
            long encodedLength = codec.CalculateEncodedLength(bitmap, orientation);
            logger.Debug("This bitmap, ({width}, {height}), requires {size}KiB encoded, {size}KiB  decoded.", 
                bitmap.Width, bitmap.Height, encodedLength/Ki, minSize/Ki);
        }

        /// <summary>
        /// Converts the bitmap to 32 bits per pixel before the codec resizes it against freeB
        /// bytes. ShowDoc treats a null result as OUT_OF_MEMORY.
        /// </summary>
        private static Bitmap FitToMemory(long freeB, Codec codec, Bitmap bitmap)
        {
            bitmap = bitmap.ToFormat32bpp();
            return codec.ResizedBitmap(freeB, bitmap);
        }

        /// <summary>
        /// Allocates the length of the encoded stream, then writes its transfer-block form. An
        /// allocation failure is returned without writing.
        /// </summary>
        private static Error WriteToRam(MemoryStream encoded)
        {
            Error err;
            var encodedStream = TransferBlocks.ToTransferBlocks(encoded);

            encodedStream.Seek(0, SeekOrigin.Begin);
			err = Memory.Allocate((uint) encoded.Length);
			if (err != SUCCESS)
			{
				return err;
			}

			err = Memory.Write(encodedStream.ToArray());
            return err;
        }

        internal static Error ShowDoc(String ResourceName, Bitmap bitmap)
        {
            Error err;
            long memoryInBytes;
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                var orientation = PadDisplay.GetOrientation();
                RotateBitmap(bitmap, orientation);

                Codec codec = new SOI16Unsafe();
                CalculateAndLogMemSize(codec, bitmap, orientation);

                // Freeing comes before the free-memory query, so the size used for resizing is
                // measured after the release.
                err = Memory.Free();
                if (err != SUCCESS)
                {
                    return err;
                }

                int free;
                (err, free) = Memory.QueryFree();
                memoryInBytes = free;
                
                if (err != SUCCESS)
                {
                    return err;
                }
                logger.Debug("Free RAM: {freeKiB}KiB.", memoryInBytes/Ki);

                var resizedBitmap = FitToMemory(memoryInBytes, codec, bitmap);

                if (resizedBitmap==null)
                {
                    return Error.OUT_OF_MEMORY;
                }

                // The factors scale a sign rectangle to the resized image: a 2000-pixel-wide page
                // shrunk to 1600 gives ResizeFactorX = 0.8.
                if (State.SetSignRectangle != null)
                {
                    State.SetSignRectangle.ResizeFactorX = (double)resizedBitmap.Width / (double)bitmap.Width;
                    State.SetSignRectangle.ResizeFactorY = (double)resizedBitmap.Height / (double)bitmap.Height;
                }

                CalculateAndLogMemSize(codec, resizedBitmap, orientation);

                MemoryStream encoded = codec.Encode(resizedBitmap, orientation);

                uint length = (uint)encoded.Length;

                Stopwatch sw = Stopwatch.StartNew();

                // A failed write is returned before the reload is started.
                err = WriteToRam(encoded);
                if (err != SUCCESS)
                {
                    return err;
                }

                LogThe.TransferSpeed(sw, length, ResourceName);
                
                // The reload is given the encoded length, not the length of the transfer-block
                // stream that was written.
                err = ReloadBitmapFromBuffer.Start(DevInfo.DeviceHandle, ResourceName, length);
            }
            return err;
        }

        /// <summary>
        /// Stops any listener first, then sends the page text, such as "3/10" for page 3 of 10, and
        /// ignores its result. A failed upload returns before the mode switch, so the pad stays in
        /// its current mode and no new listener is created.
        /// </summary>
        public static Error ShowDocAndSwitchMode(String ResourceName, int CurpageNo, int MaxpageNo, Bitmap bitmap)
        {
            ListenerBase.StopAnyListener();
            var err = SUCCESS;
            lock (ComLock)
            {
                SetDocViewPageNumStr($"{CurpageNo.ToString()}/{MaxpageNo.ToString()}");
                err = ShowDoc(ResourceName, bitmap);
                if (err != SUCCESS)
                {
                    logger.Error("Loading the document failed.");
                    return err;
                }
                SwitchMode();
                State.ButtonListener = new ButtonListener(PadMode.ScaledImageViewer);
            }
            return err;
        }

        private static string GetResourceNameBmpPdfPage() => "Bmp_PdfPage";

        /// <summary>
        /// Uses the fixed resource name "Bmp_PdfPage".
        /// </summary>
        public static Error ShowDocAndSwitchMode(int CurpageNo, int MaxpageNo, Bitmap bitmap)
        {
            return ShowDocAndSwitchMode(GetResourceNameBmpPdfPage(), CurpageNo, MaxpageNo, bitmap);
        }

        public static Error ShowDocAndSwitchMode(int CurpageNo, int MaxpageNo, String filePath)
        {
            return ShowDocAndSwitchMode(CurpageNo, MaxpageNo, new Bitmap(filePath));
        }
    }
}
