/*
 * Provides shared event plumbing for image processors, plus a tablet processor that only stores
 * whole bitmaps. Both events are static, so raising them from any instance reaches every
 * subscriber. Handlers run on background tasks rather than on the caller's thread. After storing a
 * new bitmap, TabletImageProcessor raises NewPointsAssigned and then StaticSignImgChanged.
 */
using Sig.DeviceCom;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;

namespace Sig.Driver
{
    class ImageProcessorBase
    {
        internal static event EventHandler StaticSignImgChanged;

        // Raise the event on a separate thread and therefore avoid deadlocks.
        // For the case that more than one event was raised recently, raise only one.
        private static Task signImgChangedTask;
        public virtual void RaiseSignImgChanged()
        {
            Action invokeAction = () => StaticSignImgChanged?.Invoke(null, EventArgs.Empty);
            // When an earlier raise is still running, this one is chained as a continuation, so it
            // starts only after that task completes.
            if (signImgChangedTask == null || signImgChangedTask.IsCompleted)
                signImgChangedTask = Task.Run(invokeAction);
            else
                signImgChangedTask.ContinueWith((_) => invokeAction());
        }

        internal static event EventHandler NewPointsAssigned;

        /// <summary>
        /// This per-instance lock guards reads and replacements of the signature bitmap.
        /// </summary>
        private protected readonly object signatureBitmapLock = new object();

        protected virtual void RaiseNewPointsAssigned()
        {
            TaskCollection.StartNew(() => NewPointsAssigned?.Invoke(null, EventArgs.Empty));
        }
    }

    class TabletImageProcessor : ImageProcessorBase, ImageProcessor
    {
        private Bitmap TabletSignatureImage;

        public Bitmap SignatureImage
        {
            get
            {
                lock (signatureBitmapLock)
                {
                    // A copy is returned so the caller owns it and can dispose it independently.
                    // The result is null when no image has been stored.
                    return TabletSignatureImage == null ? null : new Bitmap(TabletSignatureImage);
                }
            }
        }

        internal void SetSignatureImageAndRaiseEvents(Bitmap bitmap)
        {
            // A null bitmap is ignored and raises no events.
            if (bitmap == null) return;
            lock (signatureBitmapLock)
            {
                TabletSignatureImage = TabletSignatureImage != bitmap ? bitmap : TabletSignatureImage;
            }
            // Events are raised only after the lock is released.
            RaiseEvents();
        }

        void RaiseEvents()
        {
            RaiseNewPointsAssigned();
            RaiseSignImgChanged();
        }

        #region Not Relevant
        public Bitmap CroppedSignatureImage => SignatureImage;

        public double RadialFactor { get; set; }

        public Color LineColor { get; set; }

        public int ProcessBiometricImage(THIDReport03 r) => 0;

        public void Redraw() { }
        #endregion
    }
}
