using System;
using System.Runtime.InteropServices;

namespace Sig.Driver.Pad
{
    /// <summary>
    /// This class deals with the report 3 receiving part of the communication.
    /// </summary>
    internal static class Report3Receiver
    {
        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Copies length bytes of unmanaged memory into a new array. It returns null, and logs,
        /// when the copy fails, for example when length is above int.MaxValue or the pointer is
        /// invalid.
        /// </summary>
        private static byte[] ReadBytes(IntPtr source, uint length)
        {
            try
            {
                var managedArray = new byte[length];
                Marshal.Copy(source, managedArray, 0, (int)length);
                return managedArray;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Could not read the {length} bytes from {info}", length, source);
                return null;
            }
        }

        /// <summary>
        /// Handle Report 3 including copying the received data to the Report3Received.
        /// Additionally signal a report 3 received event.
        /// Pass data to report processor.
        /// </summary>
        /// <param name="p_userSpecific">The user specific pointer.</param>
        /// <param name="p_device">The device handle for which this notification was raised.</param>
        /// <param name="p_endPointId">The endpoint (HID Report ID) this notification was raised for.</param>
        /// <param name="p_data">The received data.</param>
        /// <param name="p_dataLength">Length of the received data.</param>
        public static void Handler(IntPtr p_userSpecific, uint p_device, uint p_endPointId, IntPtr p_data, uint p_dataLength)
        {
            // The native buffer is copied first, because it may not stay valid once the callback
            // returns.
            byte[] report = ReadBytes(p_data, p_dataLength);
            if (report == null)
            {
                logger.Error("Dropped a report because it could not be read.");
                return;
            }
            // reportProcessor is read twice, so a report can be processed and still be logged as
            // dropped if the processor is cleared between the two reads.
            State.reportProcessor?.ProcessReport(report);
            if (State.reportProcessor == null)
            {
                logger.Warn("Dropped a report because no report processor is set.");
            }
        }

    }
}
