/*
 * Switches pen drawing and touch interaction on the selected pad on or off by sending command 2
 * with a one-byte parameter, after halting report delivery. Both Enable and Disable stop the
 * receiver first, and Disable also stops any listener. The command is sent under the shared
 * ComLock, and the reply's CmdParam becomes the returned Error, with any failure logged.
 */
using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;

namespace Sig.Driver.Pad
{
    internal static class PenDrawing
    {
        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Both properties read shared state on every access, so they always reflect the currently
        /// selected device.
        /// </summary>
        static object ComLock => State.ComLock;
        static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        ///     Handles the pen drawing and touch user interaction function (enable/disable). 
        ///     The receiver will be stopped (for HidSharp communication).
        /// </summary>
        public static Error Enable()
        {
            // Report delivery is halted before the enable command goes out.
            StopReceiver();
            return LogReturnError(SendDrawingCommand(DrawingShallBe.Enabled), "enabled");
        }

        /// <summary>
        ///     Handles the pen drawing and touch user interaction function (enable/disable). 
        ///     The receiver will be stopped (for HidSharp communication).
        /// </summary>
        public static Error Disable()
        {
            // Unlike Enable, Disable also stops any active listener before halting the receiver.
            ListenerBase.StopAnyListener();
            StopReceiver();
            return LogReturnError(SendDrawingCommand(DrawingShallBe.Disabled), "disabled");
        }

        private static Error LogReturnError(TPadResponseData? response, string word)
        {
            // A null response, from no selected device or no reply, becomes error value 43.
            // Otherwise the device's CmdParam is the result code.
            var error = (Error)(response?.CmdParam ?? 43);
            if (error != Error.SUCCESS)
            {
                logger.Error("Drawing could not be {word}. Error = {error}", word, error);
            }
            return error;
        }

        private static TPadResponseData? SendDrawingCommand(DrawingShallBe drawingShallBe)
        {
            // Returning null here lets LogReturnError turn it into error 43.
            if (DevInfo == null)
            {
                logger.Error("Need a selected device. EnumerateDevices, SetDevice.");
                return null;
            }
            var command = new TPadDefaultCommand
            {
                Command = 2,
                Parameter = (byte)drawingShallBe
            };
            TPadResponseData? response;
            // Holding ComLock across send and wait keeps other pad commands from interleaving on
            // the shared channel.
            lock (ComLock)
            {
                response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, HidEndpointID.Default, command);
            }
            return response;
        }

        /// <summary>
        /// Stop the additional threads and registrations, that deliver received reports to the report handler.
        /// (Only HidSharp communication)
        /// </summary>
        internal static void StopReceiver()
        {
            // C# locks are reentrant, so callers already holding ComLock can still call this.
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return;
                }
                // Only the HIDSharp and TCPIP transports have receivers to stop. Any other type
                // leaves this as a no-op.
                switch (TWelrarenComHIDCommander.communicationType)
                {
                    case CommunicationType.HIDSharp:
                        // Receiving is disabled before the handler is cleared.
                        HidSharpWrapper.SetDataReceivingEnabled(DevInfo.DeviceHandle, HidEndpointID.Default, 0);
                        HidSharpWrapper.SetOnDataReceivedHandler(DevInfo.DeviceHandle, HidEndpointID.Default, null);
                        break;
                    case CommunicationType.TCPIP:
                        TCPWrapper.SetDataReceivingEnabled(DevInfo.DeviceHandle, HidEndpointID.Default, false);
                        TCPWrapper.SetOnDeviceRemovedHandler(0xAAAAAAAAu, false);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The byte value is sent directly as the command Parameter.
        /// </summary>
        private enum DrawingShallBe : byte
        {
            Disabled = 0x00,
            Enabled = 0x01
        }
    }
}
