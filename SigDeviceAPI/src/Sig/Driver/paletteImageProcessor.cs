/*
 * Renders each smoothed point as a round splat whose colour fades from a solid core outwards. The
 * colours come from a palette built from the constructor's colour, drawn on a white background.
 * Where splats overlap, each pixel keeps the darker colour, and every pixel written extends the
 * bounding box.
 */
namespace Sig.Driver
{
    using System;
    using System.Drawing;

    internal class PaletteImageProcessor : PadImageProcessor, ImageProcessor
    {
        internal PaletteImageProcessor(Size padBmpDimensions, Size imageDimensions, double radialFactor, Color color) : base(padBmpDimensions, imageDimensions, radialFactor, color)
        {
            TSignatureColorPlatte.Initialize(color);
            ResetImage();
        }

        internal override void ResetImage()
        {
            using var gDrawingFont = Graphics.FromImage(DirectSignatureBitmap.Bitmap);
            gDrawingFont.Clear(Color.White);
        }

        internal override void DrawSmoothPixel(double xSmooth, double ySmooth)
        {
            double radialSquared;
            double xDiff, yDiff, dist2, delta;
            // Distances are measured in pad units: each axis offset is divided by its own scale
            // squared, and the sum is then multiplied by xScale*yScale before it is compared with
            // the squared image-pixel radius.
            double xyScale = xScale * yScale;

            double p = xSmooth * xScale;
            double r = ySmooth * yScale;

            double radius = RadialFactor * maxXYScale;
            radialSquared = radius * radius;
            double yScale2Inv = 1 / (yScale * yScale);
            double xScale2 = xScale * xScale;
            double xScale2Inv = 1 / xScale2;
            // Worked example with xScale=yScale=2 and RadialFactor 1.5: radius is 3 and invDelta
            // is 1. An offset of (1,0) pixels gives dist2 1, below xScale squared (4), so delta is
            // 0 and the pixel is solid core. An offset of (2,1) gives dist2 5 and delta about
            // 0.24. An offset of (3,0) gives dist2 9, the rim, with delta 1.
            double invDelta = 1 / (radius - xScale);

            for (int cx = Math.Max(0, (int)Math.Floor(p - radius)),
                maxX = Math.Min(DirectSignatureBitmap.Width - 1, (int)Math.Ceiling(p + radius)),
                x = cx; x <= maxX; x++)
            {
                xDiff = p - x;
                xDiff *= xDiff * xScale2Inv;
                for (int cy = Math.Max(0, (int)Math.Floor(r - radius)),
                    maxY = Math.Min(DirectSignatureBitmap.Height - 1, (int)Math.Ceiling(r + radius)),
                    y = cy; y <= maxY; y++)
                {
                    yDiff = r - y;
                    yDiff *= yDiff * yScale2Inv;
                    Color oldColor = DirectSignatureBitmap.GetPixel(x, y);
                    int oldColorValue = oldColor.ToArgb();
                    // ToArgb is negative when alpha is 128 or more, so opaque pixels are
                    // considered. Pixels with a lower non-zero alpha are left alone.
                    if (oldColorValue <= 0)
                    {
                        dist2 = (xDiff + yDiff) * xyScale;
                        if (dist2 <= radialSquared)
                        {
                            if (dist2 < xScale2)
                            {
                                delta = 0;
                            }
                            else
                            {
                                delta = (Math.Sqrt(dist2) - xScale) * invDelta;
                            }

                            var splatColor = TSignatureColorPlatte.GetColor(delta * delta);
                            // Only darker colours are written, so drawing a point again or
                            // crossing strokes never lightens a pixel.
                            if (TSignatureColorPlatte.Luminance(splatColor) < TSignatureColorPlatte.Luminance(oldColor))
                            {
                                DirectSignatureBitmap.SetPixel(x, y, splatColor);
                                boundingBox.Update(x, y);
                            }
                        }
                    }
                }
            }
        }
    }
}
