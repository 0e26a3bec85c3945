/*
 * Loads a document page as the signing background. It stops any active listener and uploads the
 * bitmap through DocView.ShowDoc, then records the bitmap in State and starts a PenInput button
 * listener.
 */
using System;
using System.Drawing;
using NLog;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using static Sig.DeviceAPI.Error;
using static Sig.DeviceCom.TPadCommand;

namespace Sig.Driver.Pad
{
    internal static class DocSign
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static object ComLock { get { return State.ComLock; }  }
        private static USBDeviceInfo DevInfo { get { return DeviceState.USBDeviceInfo; } }

        public static Error LoadToBuffer(Bitmap bitmap, String ResourceName = "Bmp_PdfPage")
        {
            ListenerBase.StopAnyListener();
            Error err = SUCCESS;
            lock (State.ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                // ShowDoc may rotate the bitmap in place for the display orientation, so the
                // bitmap stored in SignBackground below is the rotated one.
                err = DocView.ShowDoc(ResourceName, bitmap);
                if (err != SUCCESS)
                {
                    logger.Error("Loading the document failed.");
                    return err;
                }

                // State is updated only after a successful upload, so a failure leaves the
                // previous background in place.
                State.SetBgImgDocSign = true;
                State.SignBackground = bitmap;
                SignatureDevice.AssignStopWatchResetHandler();
                State.ButtonListener = new ButtonListener(PadMode.PenInput);
            }
            return err;
        }
    }
}
