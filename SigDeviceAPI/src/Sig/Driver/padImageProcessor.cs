/*
 * Turns pen-pixel reports from the pad into a rendered signature bitmap. The constructor sizes a
 * PointSmoother to the pad resolution. It sizes the bitmap and BoundingBox to the output size,
 * which it first grows to at least the pad size, and derives the pad-to-image scale factors from
 * the two. Each report is decompressed into the smoother, and a background task then smooths the
 * point list and draws the points added since the last draw. Redraw repaints every point at its
 * current smoothed position. Subclasses supply ResetImage and DrawSmoothPixel, and Draw and
 * GetSignatureImage both hold signatureBitmapLock.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using LanguageExt;
using NLog;
using Sig.DeviceAPI;

namespace Sig.Driver
{
    internal abstract class PadImageProcessor : ImageProcessorBase, ImageProcessor
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal Color lineColor = Color.Blue;
        
        private const double LORENTZ = 2;

        /// <summary>
        /// Count of point-list entries at the end of the previous Draw, so an incremental draw can
        /// begin at the first point added after it.
        /// </summary>
        private int PreviousStartIndex;
        internal PointSmoother pointSmoother;
        internal BoundingBox boundingBox;
        private Task redrawTask;

        private double radialFactor = 1.5;

        public Color LineColor
        {
            get => lineColor;
            set
            {
                if (lineColor == value)
                {
                    return;
                }

                lineColor = value;
            }
        }

        /// <summary>
        /// Values outside 1..10 are ignored and the previous factor stays, e.g. setting 12 leaves
        /// 1.5.
        /// </summary>
        public double RadialFactor
        {
            get => radialFactor;
            set
            {
                if (1 <= value && value <= 10)
                {
                    radialFactor = value;
                }
            }
        }

        #region local memory image

        /// <summary>
        /// Placeholder 1x1 bitmap, replaced in the constructor by one of the grown image size.
        /// </summary>
        internal IDirectBitmap DirectSignatureBitmap = new DirectBitmap(1, 1);

        internal PadImageProcessor(Size padBmpDimensions, Size imageDimensions, double radialFactor, Color color)
        {
            logger.Debug("Arguments: {dims}", new { padBmpDimensions, imageDimensions, radialFactor, color });

            // The output is never smaller than the pad, so both scale factors are at least 1. E.g.
            // pad 320x160 with a requested 640x100 becomes 640x160, giving xScale 2, yScale 1 and
            // maxXYScale 2.
            if (imageDimensions.Width < padBmpDimensions.Width)
            {
                imageDimensions.Width = padBmpDimensions.Width;
            }

            if (imageDimensions.Height < padBmpDimensions.Height)
            {
                imageDimensions.Height = padBmpDimensions.Height;
            }

            logger.Debug("using: {dims}", new { imageDimensions });
            RadialFactor = radialFactor;
            lineColor = color;
            pointSmoother = new PointSmoother(padBmpDimensions.Width, padBmpDimensions.Height);
            DirectSignatureBitmap = new DirectBitmap(imageDimensions.Width, imageDimensions.Height);
            boundingBox = new BoundingBox(imageDimensions.Width, imageDimensions.Height);
            xScale = (double)imageDimensions.Width / padBmpDimensions.Width;
            yScale = (double)imageDimensions.Height / padBmpDimensions.Height;
            if (xScale <= 0)
            {
                xScale = 1;
            }

            if (yScale <= 0)
            {
                yScale = 1;
            }

            maxXYScale = System.Math.Max(xScale, yScale);
        }


        public System.Drawing.Bitmap SignatureImage => GetSignatureImage();

        public System.Drawing.Bitmap CroppedSignatureImage => GetCroppedSignatureImage();

        /// <summary>
        /// Returns a copy taken under the lock, so the caller can keep or dispose it while drawing
        /// goes on in the original.
        /// </summary>
        public System.Drawing.Bitmap GetSignatureImage()
        {
            lock (signatureBitmapLock)
            {
                return new System.Drawing.Bitmap(DirectSignatureBitmap.Bitmap);
            }
        }

        /// <summary>
        /// Copies the region held by boundingBox at 1:1 scale into a bitmap of exactly that size.
        /// </summary>
        public System.Drawing.Bitmap GetCroppedSignatureImage()
        {
            var cropRect = boundingBox.Rectangle;
            var bitmap = new System.Drawing.Bitmap(cropRect.Width, cropRect.Height);

            using var g = Graphics.FromImage(bitmap);
            using var signatureImage = GetSignatureImage();
            g.DrawImage(signatureImage,
                new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                cropRect,
                GraphicsUnit.Pixel);

            return bitmap;
        }

        #endregion


        #region Processing Biometric Image
        /// <summary>
        /// Always returns 0. A report that adds no new pixel returns before any event or redraw.
        /// </summary>
        public int ProcessBiometricImage(THIDReport03 r)
        {
            if (pointSmoother == null)
            {
                logger.Error("No points.");
                return 0;
            }

            if (!pointSmoother.DecompressBitmapData(r.AddrOfBitmap, r.BitmapDataLen, r.BitmapData))
            {
                return 0;
            }

            RaiseNewPointsAssigned();
            // Chains each incremental redraw after the one still running, so consecutive reports
            // are smoothed and drawn one after another in arrival order.
            if (redrawTask == null || redrawTask.IsCompleted)
            {
                redrawTask = Task.Run(() => SmoothThenDraw(false));
            }
            else
            {
                redrawTask = redrawTask.ContinueWith(_ => SmoothThenDraw(false));
            }

            return 0;
        }

        #endregion

        #region Resetting, Smoothing and Drawing image

        /// <summary>
        /// Repaints all points on a cleared image without smoothing again. The line width and
        /// colour setters call it.
        /// </summary>
        public void Redraw()
        {
            Draw(true);
            RaiseSignImgChanged();
        }

        /// <summary>
        /// With completely false, only new points get neighbour links and only they are drawn,
        /// though every point is re-smoothed. With true, linking and drawing both start from the
        /// first point.
        /// </summary>
        internal void SmoothThenDraw(bool completely)
        {
            if (pointSmoother == null)
            {
                logger.Error("No points.");
                return;
            }

            pointSmoother.SmoothPointList(completely);
            Draw(completely);
            RaiseSignImgChanged();
        }

        private void Draw(bool completelyRedraw)
        {
            lock (signatureBitmapLock)
            {
                if (pointSmoother == null)
                {
                    logger.Error("No points.");
                    return;
                }

                int drawingStartIndex;
                // A complete redraw clears the image first. An incremental one keeps earlier
                // splats, so points that smoothing moved after being drawn keep their old pixels
                // until the next complete redraw.
                if (completelyRedraw)
                {
                    drawingStartIndex = 0;
                    ResetImage();
                }
                else
                {
                    drawingStartIndex = PreviousStartIndex;
                }

                PreviousStartIndex = pointSmoother.GetPointInfoListLength();
                // No point arrived since the last draw, so every point is drawn again over the
                // existing image. E.g. a previous count of 10 and a current count of 10 draws
                // indices 0..9, whereas a current count of 15 would draw only 10..14.
                if (drawingStartIndex == PreviousStartIndex)
                {
                    drawingStartIndex = 0;
                }

                for (int i = drawingStartIndex; i < pointSmoother.GetPointInfoListLength(); i++)
                {
                    // The list holds grid indices in arrival order. xr/yr are smoothed pad
                    // coordinates, which DrawSmoothPixel scales to the image.
                    int index = pointSmoother.GetPointIndexList(i);
                    TSmoothPoint p = pointSmoother.GetPointAtIndex(index);
                    DrawSmoothPixel(p.xr, p.yr);
                }
            }
        }

        internal abstract void ResetImage();
        private protected double lorentz = LORENTZ;
        internal abstract void DrawSmoothPixel(double xSmoothed, double ySmoothed);
        /// <summary>
        /// Pad-to-image scale factors, set by the constructor and read by DrawSmoothPixel.
        /// </summary>
        private protected double xScale = 1;
        private protected double yScale = 1;
        private protected double maxXYScale = 1;

        #endregion
    }
}
