/*
 * Shows a document bitmap on the pad for signing. Any running listener is stopped first, and the
 * bitmap is then displayed through ShowDoc under the shared ComLock. Only after that succeeds does
 * the method set the document-sign background flag, keep the bitmap as State.SignBackground, reset
 * the stopwatch handler and install a ButtonListener in NoMode.
 */
using System.Drawing;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using NLog;
using static Sig.DeviceCom.PadMode;
using static Sig.DeviceAPI.State;
using static Sig.DeviceAPI.Internal.DocView;
using static Sig.DeviceCom.HidSharpWrapper;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static class DocSign
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static object ComLock => State.ComLock;

        private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        public static Error LoadToBuffer(Bitmap bitmap, string ResourceName = "Bmp_PdfPage")
        {
            ListenerBase.StopAnyListener();
            var error = Error.SUCCESS;

            lock (State.ComLock)
            {
                if (null == DevInfo)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                error = ShowDoc(ResourceName, bitmap);

                if (Error.SUCCESS != error)
                {
                    logger.Error("Loading the document failed.");
                    return error;
                }

                SetBgImgDocSign = true;

                // The caller's Bitmap object itself is stored, not a copy, so disposing it
                // afterwards affects the stored background.
                State.SignBackground = bitmap;
                SignatureDevice.AssignStopWatchResetHandler();
                State.ButtonListener = new ButtonListener(NoMode);
            }
            
            return error;
        }
    }
}
