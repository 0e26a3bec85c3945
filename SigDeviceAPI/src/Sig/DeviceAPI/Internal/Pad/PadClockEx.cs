/*
 * Reads the pad's real-time clock and turns its BCD payload into a DateTime. NaturaSignPadV1
 * devices are not queried; the host's local time stands in for them. Parsing errors become
 * Error.GENERAL_FAILURE rather than exceptions.
 */
using System;
using LanguageExt;
using NLog;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static partial class PadClockEx
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static Either<Error, DateTime> ReadClock(this Sig.DeviceCom.Device devInfo) =>
            devInfo.IsNaturaSignPadV1() == false
            ? ReadPadClock(devInfo)
                .Bind(ParseRTCAnswer)
            : EmulateDeviceTime();

        /// <summary>
        /// Any exception from parsing becomes GENERAL_FAILURE. This includes a payload too short
        /// for index 10 and digits that form no valid date, such as month 13.
        /// </summary>
        internal static Either<Error, DateTime> ParseRTCAnswer(TPadResponseData response) =>
            Try(() => ParseRtcPayload(response.PayLoad)).Match(Some, _ => None)
                .ToEither(Error.GENERAL_FAILURE);

        internal static Either<Error, DateTime> EmulateDeviceTime() =>
            Try(() => GetLocalTime()).Match(Some, _ => None)
                .ToEither(Error.GENERAL_FAILURE);

        internal static DateTime ParseRtcPayload(byte[] payload)
        {
            logger.Debug("PadClock.cs: tryong to parse CMD_READ_RTC payload from device");
            // The device gives a two-digit BCD year, which is offset from 2000. Byte 7 is not
            // read.
            var year = 2000 + FromBcd(payload[10]);
            var month = FromBcd(payload[9]);
            var day = FromBcd(payload[8]);
            var hour = FromBcd(payload[6]);
            var minute = FromBcd(payload[5]);
            var second = FromBcd(payload[4]);

            return new DateTime(year, month, day, hour, minute, second);
        }

        /// <summary>
        /// Packs two decimal digits per byte, high nibble first. For example, 0x59 gives 10*5 + 9 =
        /// 59.
        /// </summary>
        internal static int FromBcd(byte value) =>
            10 * (value >> 4) + (value & 0x0f); //BCD

        internal static DateTime GetLocalTime() =>
            DateTime.Now;
    }
}
