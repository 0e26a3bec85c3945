/*
 * Keeps a pad-sized grid of points, fills it from run-length-encoded bitmap reports and smooths
 * the jagged pixel strokes into sub-pixel positions. Each set bit becomes a point, appended to
 * pointInfoIndexList in arrival order. SmoothPointList links each new point with its assigned
 * 8-neighbours in both directions, then runs ten weighted-averaging passes over all points. Each
 * point keeps its input pixel (xi, yi) and a smoothed position (xr, yr) held within 1.5 of it.
 * AddPoint and SmoothPointList share pointLock.
 */
namespace Sig.Driver
{
    using System;
    using System.Collections.Generic;

    internal class PointSmoother
    {
        private const int GLOBAL_SMOOTHING_ITERATIONS = 10;
        private const double POINT_OWN_WEIGHT = 0.2f;
        private const double MIRRORED_OWN_WEIGHT = 0.50f;
        private const double POINT_MOVE_LIMIT = 1.5f;

        /// <summary>
        /// Position in pointInfoIndexList where the next SmoothPointList starts linking neighbours;
        /// points before it are already linked.
        /// </summary>
        private int previousSmoothingIndex;

        public int Width { get; private set; }

        public int Height { get; private set; }

        private int GetTotalArraySize()
        {
            return points.Length;
        }

        public List<int> pointInfoIndexList = new List<int>();

        public TSmoothPoint[] points;

        /// <summary>
        /// Width and Height are in pad pixels. One TSmoothPoint is preallocated per pixel, e.g.
        /// 320x160 gives 51200 entries, so every in-range grid index has an object.
        /// </summary>
        public PointSmoother(int width, int height)
        {
            Width = width;
            Height = height;
            pointInfoIndexList.Clear();
            previousSmoothingIndex = 0;

            if (Width <= 0)
            {
                throw new ArgumentException(string.Format("{0}  invalid preview BMP Parameter", Width), "Width");
            }
            else if (Height <= 0)
            {
                throw new ArgumentException(string.Format("{0}  invalid preview BMP Parameter", Height), "Height");
            }
            else
            {
                int n = Width * Height;
                points = new TSmoothPoint[n];
                for (int i = 0; i < n; i++)
                {
                    points[i] = new TSmoothPoint();
                }
            }
        }

        private readonly object pointLock = new object();

        /// <summary>
        /// Row-major index: (5,2) on a 320-wide grid is 645.
        /// </summary>
        internal int IndexOf(int x, int y)
        {
            return x + y * Width;
        }

        internal int GetPointInfoListLength()
        {
            return pointInfoIndexList.Count;
        }

        internal bool GetAssignedAt(int x, int y)
        {
            int i = IndexOf(x, y);
            return points[i].Assigned;
        }

        internal TSmoothPoint GetPointInfoAt(int x, int y)
        {
            int i = IndexOf(x, y);
            return points[i];
        }

        internal TSmoothPoint GetPointAtIndex(int index)
        {
            return points[index];
        }


        internal int GetPointIndexList(int index)
        {
            return pointInfoIndexList[index];
        }

        /// <summary>
        /// Links are one-way and unique. A neighbour already present (same reference) is not added
        /// again, so relinking during a complete resmooth is harmless. The 9 slots cover the at
        /// most 8 grid neighbours.
        /// </summary>
        internal void AddToSet(TSmoothPoint pCurrentInfo, TSmoothPoint newNeighbour)
        {
            bool toBeNeighbour = true;
            if (pCurrentInfo == null)
            {
                return;
            }

            if (newNeighbour == null)
            {
                return;
            }

            for (int ct = 0; ct < pCurrentInfo.NeighboursCount; ct++)
            {
                if (pCurrentInfo.Neighbours[ct] == newNeighbour)
                {
                    toBeNeighbour = false;
                    break;
                }
            }

            if (toBeNeighbour)
            {
                pCurrentInfo.Neighbours[(int)pCurrentInfo.NeighboursCount] = newNeighbour;
                pCurrentInfo.NeighboursCount++;
            }
        }

        /// <summary>
        /// The smoothed position starts equal to the pixel. The index list records arrival order,
        /// which incremental linking and drawing rely on.
        /// </summary>
        internal void AddPoint(int x, int y)
        {
            lock (pointLock)
            {
                int index = IndexOf(x, y);
                points[index].xi = x;
                points[index].xr = x;
                points[index].yi = y;
                points[index].yr = y;
                points[index].Assigned = true;
                pointInfoIndexList.Add(index);
            }
        }

        /// <summary>
        /// Each byte is a column of 8 stacked pixels, with bit 0 at the top, and bytes run along x
        /// within bands of 8 rows. E.g. with Width 320 and byteIndex 645, x is 5 and y is 16, so
        /// byte 0x05 sets (5,16) and (5,18). Bits that fall outside the grid are ignored.
        /// </summary>
        internal bool WriteRLEDecompressedByte(byte b, ref int byteIndex)
        {
            int i, x, y;
            bool newpoint = false;

            x = byteIndex % Width;
            y = (byteIndex / Width) * 8;     // byte = 8 pixels

            for (i = 0; i < 8; i++)
            {
                int iy = y + i;
                if ((b & (1 << i)) != 0)
                {
                    int index = IndexOf(x, iy);

                    if (x >= 0 && iy >= 0 && Width > x && Height > iy)
                    {
                        // True only if some bit hit a pixel not yet assigned. Pixels that repeat
                        // are neither added to the list again nor counted as new.
                        newpoint = newpoint || !points[index].Assigned;
                        if (!points[index].Assigned)	//no already added point
                        {
                            AddPoint(x, iy);
                        }
                    }
                }
            }

            byteIndex++;
            return newpoint;
        }

        /// <summary>
        /// A zero byte is a skip marker: the byte after it is added to the write position. Any
        /// other byte is pixel data written at the current position, which then advances by one.
        /// E.g. AddrOfBitmap 10 with data 00 03 81 skips to 13 and sets (13,0) and (13,7). Returns
        /// whether any new pixel was set.
        /// </summary>
        public bool DecompressBitmapData(UInt16 AddrOfBitmap, UInt16 BitmapDataLen, byte[] BitmapData)
        {
            bool newch = false;

            if (BitmapDataLen > 40)
            {
                throw new ArgumentException("DecompressBitmapData:  BitmapDataLen must be lees than 40");
            }

            int ct = 0;
            int wct = AddrOfBitmap;
            while (ct < BitmapDataLen)
            {
                byte c = BitmapData[ct];
                if (c == 0)
                {
                    ct++;
                    wct += BitmapData[ct];
                }
                else if (WriteRLEDecompressedByte(c, ref wct))
                {
                    newch = true;
                }
                ct++;
            };

            return newch;
        }

        /// <summary>
        /// Reflects r through at: mirroring 4 across 5 gives 6.
        /// </summary>
        internal double Mirror(double r, double at)
        {
            return at + (at - r);
        }

        internal bool IsOnALine(TSmoothPoint point)
        {
            return point.NeighboursCount == 2;
        }

        /// <summary>
        /// Clamps r to within 1.5 of i, e.g. i 6 and r 8 gives 7.5.
        /// </summary>
        internal void Limit(double i, ref double r)
        {
            if (r < i - POINT_MOVE_LIMIT)
            {
                r = i - POINT_MOVE_LIMIT;
            }
            else if (r > i + POINT_MOVE_LIMIT)
            {
                r = i + POINT_MOVE_LIMIT;
            }
        }

        /// <summary>
        /// Returns the last neighbour that is not notThisOne, or null if there is none. For a point
        /// with two neighbours, that is simply its other neighbour.
        /// </summary>
        internal TSmoothPoint GetOtherPoint(TSmoothPoint point, TSmoothPoint notThisOne)
        {
            TSmoothPoint butThisOne = null;
            for (int i = 0; i < point.NeighboursCount; i++)
            {
                if (point.Neighbours[i] != notThisOne)
                {
                    butThisOne = point.Neighbours[i];
                }
            }
            return butThisOne;
        }

        /// <summary>
        /// Updates points in place in list order, so later points in the same pass already see the
        /// new positions of earlier ones.
        /// </summary>
        internal void InternalSmoothPointInfo()
        {
            double xSum, ySum, total;
            bool lineSequence;
            for (int j = 0; j < pointInfoIndexList.Count; j++)
            {
                int index = pointInfoIndexList[j];
                TSmoothPoint infoPoint = points[index];
                TSmoothPoint neighbourPoint;
                // Mirror terms are added only when the point and all its neighbours have exactly
                // two neighbours, i.e. the point sits inside a thin line.
                lineSequence = IsOnALine(infoPoint);
                xSum = infoPoint.xr * POINT_OWN_WEIGHT;
                ySum = infoPoint.yr * POINT_OWN_WEIGHT;
                total = POINT_OWN_WEIGHT;
                // A point with zero or one neighbour, such as an isolated point or a line end,
                // averages only with itself and so stays put.
                if (infoPoint.NeighboursCount > 1)
                {
                    for (int k = 0; k < infoPoint.NeighboursCount; k++)
                    {
                        neighbourPoint = infoPoint.Neighbours[k];
                        lineSequence = lineSequence && IsOnALine(neighbourPoint);
                        xSum += neighbourPoint.xr;
                        ySum += neighbourPoint.yr;
                        total++;
                    }
                }

                // Each neighbour's further neighbour is reflected through that neighbour,
                // extrapolating the line onto this point. On a straight run x=4..8, the point at 6
                // gets 6*0.2+5+7 plus two mirrored 6s at weight 0.5, giving 19.2/3.2 = 6, so
                // straight runs don't move.
                if (lineSequence)
                {
                    TSmoothPoint other;
                    for (int k = 0; k < infoPoint.NeighboursCount; k++)
                    {
                        neighbourPoint = infoPoint.Neighbours[k];
                        other = GetOtherPoint(neighbourPoint, infoPoint);
                        if (other != null)
                        {
                            xSum += Mirror(other.xr, neighbourPoint.xr) * MIRRORED_OWN_WEIGHT;
                            ySum += Mirror(other.yr, neighbourPoint.yr) * MIRRORED_OWN_WEIGHT;
                            total += MIRRORED_OWN_WEIGHT;
                        }
                    }
                }

                // Without mirror terms, a point at y 0 between two neighbours at y 1 moves to
                // 2/2.2, about 0.91.
                xSum /= total;
                ySum /= total;

                Limit(infoPoint.xi, ref xSum);		//limit is to input point
                Limit(infoPoint.yi, ref ySum);

                infoPoint.xr = xSum;			//assign result to result
                infoPoint.yr = ySum;
            }
        }

        public void SmoothPointList(bool completelyRedraw)
        {
            if (pointInfoIndexList.Count > 0)
            {
                if (completelyRedraw)
                {
                    // A complete run relinks every point; AddToSet skips the links that already
                    // exist.
                    previousSmoothingIndex = 0;
                }

                lock (pointLock)
                {
                    int x, y, QIndex, infotype;
                    TSmoothPoint P, Q;
                    int iTotal = pointInfoIndexList.Count;

                    for (int index = previousSmoothingIndex; index < iTotal; index++)
                    {
                        QIndex = pointInfoIndexList[index];
                        P = points[QIndex];
                        x = (int)Math.Round(P.xi);
                        // Neighbours are found from the input pixels, not the smoothed positions,
                        // so links don't change as points move.
                        y = (int)Math.Round(P.yi);
                        //add the surrounding neighbours
                        for (int i = Math.Max(0, x - 1); i <= Math.Min(x + 1, Width - 1); i++)
                        {
                            for (int j = Math.Max(0, y - 1); j <= Math.Min(y + 1, Height - 1); j++)
                            {
                                if (x != i || y != j)
                                {
                                    if (GetAssignedAt(i, j))
                                    {
                                        Q = GetPointInfoAt(i, j);
                                        AddToSet(P, Q);
                                        AddToSet(Q, P);
                                    }
                                }
                            }
                        }
                    }

                    previousSmoothingIndex = iTotal;

                    // Each pass starts from the previous pass's result and covers every point, not
                    // only the new ones.
                    for (int i = 1; i <= GLOBAL_SMOOTHING_ITERATIONS; i++)
                    {
                        InternalSmoothPointInfo();
                    }
                }
            }
        }
    }

    /// <summary>
    /// xi/yi hold the input pad pixel and xr/yr the smoothed position. Neighbours is filled only up
    /// to NeighboursCount.
    /// </summary>
    internal class TSmoothPoint
    {
        public bool Assigned;
        public double xi;
        public double yi;
        public double xr;
        public double yr;
        public short NeighboursCount;
        public TSmoothPoint[] Neighbours = new TSmoothPoint[9];
    }
}
