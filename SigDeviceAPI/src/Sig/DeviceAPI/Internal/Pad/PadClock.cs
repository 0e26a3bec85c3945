/*
 * Reads the pad's real-time clock. Read sends command 12 under the shared ComLock and returns the
 * raw response together with the device's status code. Query hands the response payload to
 * RTCPayloadParser to obtain a DateTime. A missing device, no response, a device error or an
 * exception leaves the time null.
 */
using System;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using LanguageExt;
using NLog;
using static LanguageExt.Prelude;
using static Sig.DeviceCom.TWelrarenComHIDCommander;
using static Sig.DeviceAPI.State;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static class PadClock
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        internal static (Error, DateTime?) Query()
        {
            try
            {
                var (error, payload) = Read();

                // Read returns a response even when it carries a device error, but such a response
                // is rejected here, so the error code reaches the caller with no time.
                if (Error.SUCCESS != error || null == payload)
                {
                    logger.Error("Reading device clock failed.");
                    return (error, null);
                }

                var parser = new RTCPayloadParser(payload.Value.PayLoad);

                return (error, parser.Time);
            }
            catch (System.Exception e)
            {
                // Any exception in the try block, such as one thrown while parsing the payload,
                // becomes GENERAL_FAILURE instead of propagating.
                logger.Error(e, "The time format of the device could not be understood.");
                logger.Warn("Uses the local time instead.");
                return (Error.GENERAL_FAILURE, null);
            }
        }

        private static (Error, TPadResponseData?) Read()
        {
            if (null == DevInfo)
            {
                logger.Error("Device connected? EnumerateDevices. SetDevice.");
                return (Error.DeviceNotConnected, null);
            }

            const byte YearGetCommand = 12;
            var cmd = new TPadDefaultCommand
            {
                Command = YearGetCommand
            };

            lock (State.ComLock)
            {
                var maybeResponse = SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, cmd);
                if (null == maybeResponse) return (Error.GENERAL_FAILURE, null);
                var error = (Error) maybeResponse.Value.CmdParam;

                if (Error.SUCCESS != error)
                    logger.Error("Failed reading the device time: {error}",
                        new {error, maybeResponse});

                return (error, maybeResponse);
            }
        }
    }
}
