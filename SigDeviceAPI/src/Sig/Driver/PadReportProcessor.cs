/*
 * Turns raw HID report-03 bytes from a pad into stored biometric frames. Each report is decoded
 * into a THIDReport03 and passed to the image processor. If it passes a validity test that depends
 * on whether the device supports SSP messages, it is converted into a BioBlock and handed to
 * BioDataFrames together with the running report counter.
 */
using Sig.CustomExtensions;
using Sig.Crypto.BioBlocks;
using NLog;
using Sig.DeviceAPI;
using System.Diagnostics.CodeAnalysis;
using static Sig.Driver.Pad;

namespace Sig.Driver
{
    class PadReportProcessor
    {
        [ExcludeFromCodeCoverage]
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private ImageProcessor imageProcessor;
        private BioDataFrames bioDataFrames;
        private int reportCounter;

        private static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;

        internal PadReportProcessor(BioDataFrames bioDataFrames, ImageProcessor drawer)
        {
            this.bioDataFrames = bioDataFrames;
            this.imageProcessor = drawer;
        }

        /// <summary>
        /// Returns the counter value used for this report and then increments it. With the counter
        /// at 5, a valid frame is stored with 5, 5 is returned and the counter becomes 6. Invalid
        /// frames also use up a counter value, while undecodable reports or missing device info
        /// leave the counter unchanged.
        /// </summary>
        internal int ProcessReport(byte[] report3Data)
        {
            logger.Trace("Biodata_InReport: {biodata}", System.BitConverter.ToString(report3Data));

            if (report3Data.ToStructure<THIDReport03>() is THIDReport03 report03 && DevInfo != null)
            {
                imageProcessor.ProcessBiometricImage(report03);
                if (IsValidFrame(report03, DevInfo.IsSSPMessageSupported))
                {
                    bioDataFrames.ProcessBiometricFrames(BioBlockFromReport(report03), reportCounter);
                }
                else

                {
                    logger.Trace("Dropped an invalid frame.");
                }
            }
            else
            {
                logger.Warn("This might be a problem.");
                return reportCounter;
            }
            return reportCounter++;
        }

        private static bool IsValidFrame(THIDReport03 report3, bool sspMessageSupport) =>
        sspMessageSupport
            ? report3.IsValid > 0
            : report3.ZPressure1 != 0 || report3.ZPressure2 != 0;

        private static BioBlock BioBlockFromReport(THIDReport03 report) =>
            new BioBlock()
            {
                LineNumber1 = report.LineNum1,
                X1 = report.XPos1,
                Y1 = report.YPos1,
                Z1 = report.ZPressure1,
                LineNumber2 = report.LineNum2,
                X2 = report.XPos2,
                Y2 = report.YPos2,
                Z2 = report.ZPressure2
            };
    }
}
