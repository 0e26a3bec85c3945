/*
 * Decodes the pad's real-time clock answer into a DateTime by reading packed BCD fields at fixed
 * offsets within the payload.
 */
using System;

namespace Sig.Driver
{
    internal class RTCPayloadParser
    {
        public DateTime Time { get; private set; }

        public RTCPayloadParser(byte[] payload) => Time = ParseRTCAnswer(payload);

        public static DateTime ParseRTCAnswer(byte[] payload)
        {
            // From driver  --
            //      t_pad_rtc_valueDataWithStatus = packed record
            //          seconds: byte;  // 0-59
            //          minutes: byte;  // 0-59
            //          hours: byte;    // 0-23
            //          weekday: byte;  // 1-7
            //          day: byte;      // 1-31
            //          month: byte;    // 1-12
            //          year: byte;
            //          status: byte;
            //      end;

            uint BCDToInt(byte value) => 10U * (uint)(value >> 4) + (value & 15U);

            // Seconds through year sit at offsets 4 to 10; weekday (offset 7) and status are not
            // used. Each byte is BCD, so 0x23 decodes to 2 * 10 + 3 = 23, which gives the year
            // 2023.
            var year = (int)(2000 + BCDToInt(payload[10]));
            var month = (int)BCDToInt(payload[9]);
            var day = (int)BCDToInt(payload[8]);
            var hour = (int)BCDToInt(payload[6]);
            var minute = (int)BCDToInt(payload[5]);
            var second = (int)BCDToInt(payload[4]);

            // An invalid field, such as month 0, makes the DateTime constructor throw, and a
            // payload shorter than 11 bytes fails on indexing first. The result has an unspecified
            // kind.
            return new DateTime(year, month, day, hour, minute, second);
        }
    }
}
