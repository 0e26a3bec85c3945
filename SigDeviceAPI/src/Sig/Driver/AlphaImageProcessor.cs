/*
 * Draws a soft dot into DirectSignatureBitmap for each smoothed pen position, with opacity falling
 * off from the dot's center. It widens the bounding box over every pixel it writes. ResetImage
 * swaps in a blank bitmap of the same size under signatureBitmapLock.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Linq;
using TabletPc;

namespace Sig.Driver
{
    class AlphaImageProcessor : PadImageProcessor, ImageProcessor
    {
        internal AlphaImageProcessor(Size padBmpDimensions, Size imageDimensions, double radialFactor, Color color)
            : base(padBmpDimensions, imageDimensions, radialFactor, color) { }

        internal override void ResetImage()
        {
            lock (signatureBitmapLock)
            {
                var width = DirectSignatureBitmap.Width;
                var height = DirectSignatureBitmap.Height;

                // A new DirectBitmap starts with all-zero bits, so every pixel is fully
                // transparent.
                DirectSignatureBitmap = new DirectBitmap(width, height);
            }
        }

        internal override void DrawSmoothPixel(double xSmoothed, double ySmoothed)
        {
            var sx = xSmoothed * xScale;
            var sy = ySmoothed * yScale;
            double yScaleSqrRcp = 1.0 / (yScale * yScale);
            double xScaleSqr = xScale * xScale;
            double xScaleSqrRcp = 1.0 / xScaleSqr;
            double rfStd = RadialFactor * maxXYScale;
            double rfRcpSqr = 1.0 / (rfStd * rfStd);

            // The visited window is the square of half-side rfStd around the scaled point, clipped
            // to the bitmap. For example, sx = 10.4 and rfStd = 2 give x from 8 to 13.
            var x0 = Math.Max(0, (int)Math.Floor(sx - rfStd));
            var x1 = Math.Min(DirectSignatureBitmap.Width - 1, (int)Math.Ceiling(sx + rfStd));
            for (var x = x0; x <= x1; ++x)
            {
                var dx = sx - x;
                dx *= dx * xScaleSqrRcp;

                var y0 = Math.Max(0, (int)Math.Floor(sy - rfStd));
                var y1 = Math.Min(DirectSignatureBitmap.Height - 1, (int)Math.Ceiling(sy + rfStd));

                for (var y = y0; y <= y1; ++y)
                {
                    var dy = sy - y;
                    dy *= dy * yScaleSqrRcp;
                    // dRad is the squared distance in unscaled input units divided by rfStd
                    // squared. Only pixels with dRad <= 1 fall inside the elliptical dot.
                    double dRad = (dx + dy) * rfRcpSqr;

                    if (1 < dRad)
                        continue;

                    Color cPix = DirectSignatureBitmap.GetPixel(x, y);
                    // The falloff is Lorentzian: dRad = 0 gives alpha 255, and a larger dRad gives
                    // a lower alpha.
                    int alpha = (int)(255 / (1.0 + lorentz * dRad));
                    // Where dabs of the line color overlap, the pixel keeps the strongest alpha
                    // already there. A pixel of any other color is overwritten.
                    if (alpha <= cPix.A && cPix.R == lineColor.R && cPix.G == lineColor.G && cPix.B == lineColor.B)
                        continue;

                    var c = Color.FromArgb(alpha, lineColor);
                    DirectSignatureBitmap.SetPixel(x, y, c);
                    boundingBox.Update(x, y);
                }
            }
        }
    }
}
