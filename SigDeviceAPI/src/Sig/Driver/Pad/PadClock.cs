/*
 * Reads the pad's real-time clock. Read sends GET_TFT_TIME and returns the device status together
 * with the raw response, and Query parses the payload into a DateTime with RTCPayloadParser. Only
 * the send-and-wait step runs under the shared lock.
 */
using System;

using NLog;

using Sig.DeviceAPI;
using Sig.DeviceCom;
using com = Sig.DeviceCom.WelrarenComNative;

namespace Sig.Driver.Pad
{
    static class PadClock
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// Any exception, including one thrown while parsing the payload, becomes GENERAL_FAILURE
        /// with no time. A device error is passed through unchanged, also with a null time.
        /// </summary>
        internal static (Error, DateTime?) Query()
        {
            try
            {
                var (error, response) = Read();
                if (error != Error.SUCCESS || !response.HasValue)
                {
                    logger.Error("Reading device clock failed.");
                    return (error, null);
                }

                var clock = new RTCPayloadParser(response.Value.PayLoad);
                return (error, clock.Time);
            }
            catch (Exception exc)
            {
                logger.Error(exc, "The time format of the device could not be understood.");
                logger.Warn("Uses the local time instead.");
                return (Error.GENERAL_FAILURE, null);
            }
        }

        static (Error, TPadResponseData?) Read()
        {
            if (DevInfo == null)
            {
                logger.Error("Device connected? EnumerateDevices. SetDevice.");
                return (Error.DeviceNotConnected, null);
            }

            var cmd = new TPadDefaultCommand
            {
                Command = (byte) Sop.GET_TFT_TIME,
            };

            lock (State.ComLock)
            {
                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse
                    (DevInfo.DeviceHandle, com.WRITE_ENDPOINT, cmd);
                if (!response.HasValue)
                    return (Error.GENERAL_FAILURE, null);
                // CmdParam carries the device's status code. The response is returned even when
                // that code is not SUCCESS, so callers must check the error before using it.
                var error = (Error) response.Value.CmdParam;
                if (error != Error.SUCCESS)
                    logger.Error("Failed reading the device time: {error}", new { error, response });

                return (error, response);
            }
        }
    }
}
