/*
 * Forwards pen reports from the tablet to the shared report processor. Handler copies the event's
 * two sample points into a BioBlock and passes it, with the event's bitmap, to
 * State.tabletReportProcessor. Reports that arrive while no processor is set are logged as
 * warnings and discarded.
 */
using Sig.Crypto.BioBlocks;
using NLog;
using static Sig.Driver.TabletPc;

namespace Sig.Driver.Tablet
{
    static class Receiver
    {
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// treat different vendor implementations equal 
        /// </summary>
        /// <param name="e">response from the digitizer tablet</param>
        internal static void Handler(object sender, TabletPenArgs e)
        {
            // The check runs for each report, since the processor can be unset when events arrive.
            if (State.tabletReportProcessor == null)
            {
                logger.Warn("Dropping report because of missing report processor.");
                return;
            }
            var currentDataSet = BuildBlock(e);
            State.tabletReportProcessor.ProcessReport(currentDataSet, e.bitmap);
        }

        private static BioBlock BuildBlock(TabletPenArgs e)
        {
            // The casts to ushort keep only the low 16 bits of integer inputs unless the code is
            // compiled as checked, so -1 would become 65535.
            return new BioBlock
            {
                LineNumber1 = (ushort)e.LineNumber1,
                X1 = (ushort)e.X1,
                Y1 = (ushort)e.Y1,
                Z1 = (ushort)e.Z1,

                LineNumber2 = (ushort)e.LineNumber2,
                X2 = (ushort)e.X2,
                Y2 = (ushort)e.Y2,
                Z2 = (ushort)e.Z2,
            };
        }
    }
}
