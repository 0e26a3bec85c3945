/*
 * Holds one point with integer and real x and y, a tuple view of the integer pair, and a nine-slot
 * neighbour array with a count.
 */
using System;

namespace Sig.DeviceAPI.Internal
{
    using static Math;

    internal class TSmoothPoint
    {
        internal (int xi, int yi) xy => (xi, yi);
        public int xi;
        public int yi;
        public double xr;
        public double yr;
        public short NeighboursCount;
        public TSmoothPoint[] Neighbours = new TSmoothPoint[9];
    }
}
