/*
 * Tracks the smallest box enclosing all coordinates passed to Update. It starts inverted, with
 * minima at the size and maxima at 0, so the first point sets both bounds.
 */
using System.Drawing;

namespace Sig.Driver
{
    class BoundingBox
    {
        private int smallestX;
        private int biggestX;
        private int smallestY;
        private int biggestY;

        public BoundingBox(int width, int height)
        {
            Reset(width, height);
        }

        public void Update(int sx, int sy)
        {
            //minx<w maxx>0
            //miny<h maxy>0
            if (sx < smallestX) smallestX = sx;
            if (biggestX < sx) biggestX = sx;
            if (sy < smallestY) smallestY = sy;
            if (biggestY < sy) biggestY = sy;
        }

        void Reset(int width, int height)
        {
            //minx=w maxx=0
            //miny=h maxy=0
            smallestX = width;
            smallestY = height;
            biggestX = 0;
            biggestY = 0;
        }
        /// <summary>
        /// Width and height are max minus min, so a single point (5,5) yields Rectangle(5,5,0,0).
        /// Before any Update the size is (-width, -height).
        /// </summary>
        public Rectangle Rectangle
        {
            get
            {
                return new Rectangle(
                    this.smallestX,
                    this.smallestY,
                    this.biggestX - this.smallestX,
                    this.biggestY - this.smallestY);
            }
        }

    }
}
