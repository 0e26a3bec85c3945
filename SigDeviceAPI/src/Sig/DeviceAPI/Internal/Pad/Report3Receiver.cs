/*
 * Builds the handler for report 3 frames; whether the pad supports SSP messaging is asked once,
 * when the handler is built.
 */
using System;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class Report3Receiver
    {
        internal static DataReceived GetHandler(Device device, PadReportProcessor reportProcessor)
        {
            // An unknown answer counts as no support.
            bool isSspMessagingSupported = device.IsSspMessagingSupported().IfNone(false);
            Predicate<THIDReport03> isValid = (THIDReport03 report) => IsValidFrame(report, isSspMessagingSupported);
            return (octets) => reportProcessor.ProcessReport(isValid, octets);
        }

        /// <summary>
        /// With SSP messaging the report's own IsValid flag decides. Otherwise one pressure sample
        /// must be non-zero; for example, pressures 0 and 12 pass.
        /// </summary>
        static bool IsValidFrame(THIDReport03 report3, bool sspMessageSupport)
        {
            if (!sspMessageSupport)
                return (report3.ZPressure1 != 0) || (report3.ZPressure2 != 0);
            return report3.IsValid >= 1;
        }
    }
}
