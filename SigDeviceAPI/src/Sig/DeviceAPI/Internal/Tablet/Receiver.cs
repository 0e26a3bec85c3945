/*
 * Converts each tablet pen event into a BioBlock holding two samples of line number, X, Y and Z,
 * each narrowed to ushort. The block is passed with the event's bitmap to the shared
 * State.tabletReportProcessor. Events that arrive while no processor is set are logged and
 * dropped.
 */
using NLog;
using TabletPc;

namespace Sig.DeviceAPI.Internal.Tablet
{
    internal static class Receiver
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static void Handler(object sender, TabletPenArgs e)
        {
            if (State.tabletReportProcessor == null)
            {
                logger.Warn("Dropping report because of missing report processor.");
                return;
            }

            var block = BuildBlock(e);
            State.tabletReportProcessor.ProcessReport(block, e.bitmap);
        }

        private static Crypto.BioBlocks.BioBlock BuildBlock(TabletPenArgs e)
        {
            return new Crypto.BioBlocks.BioBlock
            {
                LineNumber1 = (ushort) e.LineNumber1,
                X1 = (ushort) e.X1,
                Y1 = (ushort) e.Y1,
                Z1 = (ushort) e.Z1,
                LineNumber2 = (ushort) e.LineNumber2,
                X2 = (ushort) e.X2,
                Y2 = (ushort) e.Y2,
                Z2 = (ushort) e.Z2
            };
        }
    }
}
