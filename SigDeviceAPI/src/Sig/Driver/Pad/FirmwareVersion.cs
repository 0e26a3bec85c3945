/*
 * Reads the pad's firmware version by sending the get-version command and parsing the reply
 * payload into a TPadResponseVersionNumber, giving None on any failure.
 */
using LanguageExt;
using NLog;
using Sig.DeviceCom;
using static LanguageExt.Prelude;
using Sig.CustomExtensions;

namespace Sig.Driver.Pad
{
    internal static class FirmwareVersion
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        private static object ComLock => State.ComLock;

        private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// Takes the shared lock, checks that a device is selected, then delegates to the handle
        /// overload.
        /// </summary>
        internal static Option<TPadResponseVersionNumber> Read()
        {
            lock (ComLock)
            {
                if ( DevInfo == null )
                {
                    logger.Error("No device selected. " + State.NO_DEVICE);
                    return None;
                }
                return Read(DevInfo.DeviceHandle);
            }
        }
        /// <summary>
        /// This overload takes no lock of its own. It gives None when there is no reply, no
        /// payload, or a payload that does not convert to the structure.
        /// </summary>
        internal static Option<TPadResponseVersionNumber> Read(uint deviceHandle)
        {
            TPadDefaultCommand defaultcommand = new TPadDefaultCommand() {
                Command = (byte)TPadCommands.PAD_CMD_GET_VERSION_NUMBER
            };
            var response = TWelrarenComHIDCommander
                .SendAndWaitForCommandResponse<TPadDefaultCommand>(deviceHandle, 0, defaultcommand);
            if(!response.HasValue)
            {
                return None;
            }
            if(response.Value.PayLoad!=null)
            {
                var version = response.Value.PayLoad.ToStructure<TPadResponseVersionNumber>();
                if(version.HasValue)
                {
                    return Some(version);
                }
            }
            return None;
        }
    }
}
