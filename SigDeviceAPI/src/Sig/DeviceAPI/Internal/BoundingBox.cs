/*
 * Tracks the smallest and largest x and y values fed to it and turns them into a Skia integer
 * rectangle. The rectangle is clamped to the limits given at construction, either as is or after
 * each edge is scaled by separate x and y factors.
 */
using System;
using LanguageExt;
using NLog;
using SkiaSharp;

namespace Sig.DeviceAPI.Internal
{
    internal class BoundingBox
    {
        private int left;
        private int right;
        private int top;
        private int bottom;
        private readonly int maxWidth;
        private readonly int maxHeight;

        internal BoundingBox(int maxWidth, int maxHeight)
        {
            this.maxWidth = maxWidth;
            this.maxHeight = maxHeight;
            // Edges start inverted, with left and top at the maximum and right and bottom at zero,
            // so the first point seen sets each edge. With no points, left stays past right.
            left = maxWidth;
            top = maxHeight;
            right = 0;
            bottom = 0;
        }

        internal void Update(int x, int y)
        {
            UpdateX(x);
            UpdateY(y);
        }

        internal void UpdateY(int y)
        {
            if (y < top) top = y;
            if (bottom < y) bottom = y;
        }

        internal void UpdateX(int x)
        {
            if (x < left) left = x;
            if (right < x) right = x;
        }

        internal SKRectI SkiaRectangle()
        {
            return new SKRectI(Math.Max(0, left), Math.Max(0, top), Math.Min(maxWidth - 1, right), Math.Min(maxHeight - 1, bottom));
        }

        /// <summary>
        /// Scaled edges round outward, with floor for left and top and ceiling for right and
        /// bottom, and are then clamped to the limits. With xScale 1.25, left 8 and right 12 become
        /// 10 and 15.
        /// </summary>
        internal SKRectI SkiaRectangle(double xScale, double yScale)
        {
            return new SKRectI(
                (int)Math.Max(0, Math.Floor(xScale * left)),
                (int)Math.Max(0, Math.Floor(yScale * top)),
                (int)Math.Min(maxWidth - 1, Math.Ceiling(xScale * right)),
                (int)Math.Min(maxHeight - 1, Math.Ceiling(yScale * bottom)));
        }
    }

}
