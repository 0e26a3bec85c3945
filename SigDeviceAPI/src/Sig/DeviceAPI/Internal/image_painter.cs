/*
 * Renders pad points as filled dots onto a Skia surface sized for a canvas at least as large as
 * the pad bitmap. The canvas transform scales pad coordinates to canvas pixels, so points are
 * drawn in pad units. Each GetImage call draws only points added since the last call and returns a
 * snapshot. That snapshot can be cropped to a bounding box kept in pad units and scaled to canvas
 * pixels when the image is taken. A lock serialises drawing and snapshotting.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using LanguageExt;
using NLog;
using SkiaSharp;
using Sig.DeviceAPI.Internal.Helper;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal
{
    internal struct PadImageSizes
    {
        internal readonly int PadBmpWidth;
        internal readonly int PadBmpHeight;

        internal readonly int CanvasWidth;
        internal readonly int CanvasHeight;

        internal double XScale => (double)CanvasWidth / PadBmpWidth;
        internal double YScale => (double)CanvasHeight / PadBmpHeight;

        internal double MaxXYScale => Math.Max(XScale, YScale);

        private PadImageSizes(int padBmpWidth, int padBmpHeight, int canvasWidth, int canvasHeight)
        {
            PadBmpHeight = padBmpHeight;
            PadBmpWidth = padBmpWidth;
            CanvasWidth = canvasWidth;
            CanvasHeight = canvasHeight;
        }

        /// <summary>
        /// Rejects non-positive canvas sizes and raises each canvas side to at least the pad side,
        /// so both scales are at least one. For example, pad 800x480 with canvas 400x600 becomes
        /// canvas 800x600, giving XScale 1.0 and YScale 1.25.
        /// </summary>
        internal static Option<PadImageSizes> Of(int padBmpWidth, int padBmpHeight, int canvasWidth, int canvasHeight)
        {
            if (0 >= canvasWidth || 0 >= canvasHeight)
            {
                return None;
            }

            return Some(new PadImageSizes(padBmpWidth, padBmpHeight, canvasWidth < padBmpWidth ? padBmpWidth : canvasWidth,
                canvasHeight < padBmpHeight ? padBmpHeight : canvasHeight));
        }
    }

    internal class PadImagePainter : IDisposable
    {
        private readonly PadImageSizes sizes;
        private readonly double radialFactor = 1.5;
        /// <summary>
        /// The dot radius is in pad coordinates; the canvas transform scales it, so strokes keep
        /// a similar look after scaling.
        /// </summary>
        private float radius => (float)radialFactor;
        /// <summary>
        /// Guards the surface so that drawing and snapshots taken from different threads do not
        /// overlap.
        /// </summary>
        private readonly object signatureBitmapLock = new object();
        private readonly SKImageInfo info;
        private readonly SKSurface surface;
        internal BoundingBox boundingBox;
        private readonly GetPoints getPoints;
        /// <summary>
        /// Count of points already drawn. Each call resumes drawing from here, which relies on
        /// earlier points in the list staying the same.
        /// </summary>
        private int cachedStartIndex;
        private readonly bool crop;
        private readonly SKPaint paint;
        private bool disposed;

        internal PadImagePainter(PadImageSizes sizes, GetPoints getPoints, SKColor color, double radialFactor, bool crop)
        {
            this.sizes = sizes;
            this.getPoints = getPoints;
            // Clamped to 0.1..10; the dot radius reads this field.
            this.radialFactor = Math.Min(10, Math.Max(0.1, radialFactor));
            this.crop = crop;

            paint = new SKPaint
            {
                Color = color,
                MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, (float)radialFactor)
            };

            info = new SKImageInfo(sizes.CanvasWidth, sizes.CanvasHeight,
                SKColorType.Rgba8888, SKAlphaType.Premul);
            surface = SKSurface.Create(info);
            surface.Canvas.Scale((float)sizes.XScale, (float)sizes.YScale);
            // The box's limits are the canvas size because its scaled rectangle is clamped in
            // canvas pixels, while updates arrive in pad units.
            boundingBox = new BoundingBox(sizes.CanvasWidth, sizes.CanvasHeight);
        }

        internal Option<SKImage> GetImage()
        {
            void ResetImage()
            {
                surface.Canvas.Clear();
            }

            void Draw(bool completelyRedraw)
            {
                int startIndex;

                if (completelyRedraw)
                {
                    startIndex = cachedStartIndex = 0;
                    ResetImage();
                }
                else
                {
                    startIndex = cachedStartIndex;
                }

                var points = getPoints();
                // The fold adds one to the start index for every point it draws. With 10 cached
                // and 15 returned, points 10 to 14 are drawn and the cache becomes 15.
                cachedStartIndex =
                    points.Skip(startIndex).Fold(startIndex, (s, p) =>
                    {
                        DrawCenteredCircle(p);
                        return s + 1;
                    });
            }

            // When the lock is busy for 100 ms, drawing is skipped and a snapshot of what is
            // drawn so far is returned.
            if (Monitor.TryEnter(signatureBitmapLock, TimeSpan.FromMilliseconds(100)))
            {
                try
                {
                    Draw(false);
                }
                finally
                {
                    Monitor.Exit(signatureBitmapLock);
                }
            }

            // The snapshot waits for the lock with no time limit, even when drawing was skipped.
            lock (signatureBitmapLock)
            {
                return GetSKImage();
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                surface.Dispose();
            }

            disposed = true;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Widens the box by the dot radius on each side, rounding outward; a point at x 10 with
        /// radius 1.5 spans 8 to 12.
        /// </summary>
        private Unit UpdateCenteredCircle(SKPoint center)
        {
            boundingBox.UpdateX((int)Math.Floor(center.X - radius));
            boundingBox.UpdateX((int)Math.Ceiling(center.X + radius));
            boundingBox.UpdateY((int)Math.Floor(center.Y - radius));
            boundingBox.UpdateY((int)Math.Ceiling(center.Y + radius));
            return unit;
        }

        private Unit DrawCenteredCircle(SKPoint center)
        {
            surface.Canvas.DrawCircle(center, radius, paint);

            return crop ? UpdateCenteredCircle(center) : unit;
        }

        /// <summary>
        /// A null from Subset becomes None through Optional.
        /// </summary>
        private Option<SKImage> GetSKImage()
        {
            return crop
                ? Optional(ImageHelper.FlushSnapshot(surface).Subset(boundingBox.SkiaRectangle(sizes.XScale, sizes.YScale)))
                : Some(ImageHelper.FlushSnapshot(surface));
        }
    }
}
