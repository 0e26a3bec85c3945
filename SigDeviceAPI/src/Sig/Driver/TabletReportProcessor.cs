/*
 * Stores each tablet BioBlock with a counter that starts at 0 and rises by one per call, with no
 * validity check, then passes the bitmap on to the tablet image processor.
 */
using System.Drawing;

using Sig.Crypto.BioBlocks;


namespace Sig.Driver
{
    class TabletReportProcessor
    {
        private BioDataFrames bioDataFrames;
        internal TabletImageProcessor tabletImageProcessor;
        private int reportCounter;

        public void ProcessReport(BioBlock block, Bitmap bitmap)
        {
            bioDataFrames.ProcessBiometricFrames(block, reportCounter++);
            tabletImageProcessor.SetSignatureImageAndRaiseEvents(bitmap);
        }

        public TabletReportProcessor(BioDataFrames bioDataFrames, TabletImageProcessor tabletImageProcessor)
        {
            this.tabletImageProcessor = tabletImageProcessor;
            this.bioDataFrames = bioDataFrames;
        }
    }
}
