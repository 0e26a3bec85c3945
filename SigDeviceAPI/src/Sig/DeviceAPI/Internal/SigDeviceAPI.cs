/*
 * Turns tablet pen data into integer pixel points, smooths them, and separately paints a bitmap of
 * the signature. PointSmoother collects points from two sources: RLE bitmap reports, where each
 * byte is a column of eight vertical pixels, and bioblock frames, where successive positions on
 * the same line number are joined by interpolated points. Each coordinate is kept once, in a map
 * plus a queue that remembers first-seen order. SmoothPointList then links 8-connected neighbours
 * and moves each point's real-valued coordinates toward a weighted average, capped near its
 * integer origin; GetPoints reads the result. ReadSignatureImageOptions holds rendering settings,
 * and TabletImagePainter draws raw report coordinates into a growing bitmap and notifies two
 * callbacks.
 */
using System;
using System.Drawing;
using System.Collections.Concurrent;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using Sig.Crypto.BioBlocks;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal
{
    internal class PointSmoother
    {
        /// <summary>
        /// Holds one point per integer pixel; neighbour lookups and duplicate checks go through
        /// this map.
        /// </summary>
        private readonly ConcurrentDictionary<(int, int), TSmoothPoint> pointMap = new ConcurrentDictionary<(int, int), TSmoothPoint>();
        /// <summary>
        /// The same points in first-insertion order; smoothing, GetPoints and the incremental
        /// linking index all walk this order.
        /// </summary>
        private readonly ConcurrentQueue<TSmoothPoint> pointQueue = new ConcurrentQueue<TSmoothPoint>();

        internal int Width { get; private set; }
        internal int Height { get; private set; }
        /// <summary>
        /// Creates the point with real coordinates equal to its integer ones. For a new coordinate
        /// the add factory stores and enqueues it, and AddOrUpdate's update branch then returns
        /// that same stored point. For an existing coordinate the stored point is returned and the
        /// fresh one is dropped, so the queue holds each pixel once.
        /// </summary>
        private TSmoothPoint SetPoint(int x, int y)
        {
            TSmoothPoint p = new TSmoothPoint() { xi = x, xr = x, yi = y, yr = y };

            return pointMap.AddOrUpdate(p.xy,
                (key) =>
                {
                    pointMap.TryAdd(p.xy, p);
                    pointQueue.Enqueue(p);
                    return p;
                },
                (key, old) => { return old; }
            );
        }

        internal Seq<SKPoint> GetPoints()
        {
            return pointQueue
                .ToSeq()
                .Map(p => new SKPoint((float)p.xr, (float)p.yr));
        }

        /// <summary>
        /// Line number and position of the last accepted bioblock frame; a frame is joined to this
        /// position only when its line number matches. Starts at -1.
        /// </summary>
        internal int lastLineNumber = -1;

        /// <summary>
        /// Increment along the major axis when interpolating a segment; 1.0 gives one point per
        /// pixel column or row.
        /// </summary>
        internal double STEP = 1.0;
        internal int lastXPosition = 0;
        internal int lastYPosition = 0;

        internal PointSmoother(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// Returns None when either dimension is zero or negative, so the modulo and division by
        /// Width in WriteRLEDecompressedByte never see zero.
        /// </summary>
        internal static Option<PointSmoother> Of(
            int width,
            int height) =>
                0 >= width
                || 0 >= height
                ? None
                : new PointSmoother(width, height);

        /// <summary>
        /// Smoothing weights: a point's own position counts 0.2 against 1.0 per neighbour and 0.5
        /// per mirrored second neighbour. No smoothed coordinate may leave its integer origin by
        /// more than 1.5.
        /// </summary>
        private const int GLOBAL_SMOOTHING_ITERATIONS = 1;
        private const double POINT_OWN_WEIGHT = 0.2f;
        private const double MIRRORED_OWN_WEIGHT = .5;
        private const double POINT_MOVE_LIMIT = 1.5;
        /// <summary>
        /// Queue position up to which points already have neighbour links; SmoothPointList links
        /// only points from here on unless asked to redo all.
        /// </summary>
        private int previousSmoothingIndex = 0;

        private int Count => pointMap.Count;

        private bool GetAssignedAt(int x, int y) => pointMap.ContainsKey((x, y));

        private TSmoothPoint GetPoint(int x, int y) => pointMap.TryGetValue((x, y), out var point) ? point : null;

        /// <summary>
        /// Appends newNeighbour to the neighbour array unless it is already there, so linking the
        /// same pair twice has no effect; a null on either side is ignored. Links are one-way here,
        /// and SmoothPointList calls this in both directions.
        /// </summary>
        private void AddToSet(
            TSmoothPoint pCurrentInfo,
            TSmoothPoint newNeighbour)
        {
            bool flag = true;

            if (pCurrentInfo == null)
                return;

            if (newNeighbour == null)
                return;

            for (int i = 0; i < pCurrentInfo.NeighboursCount; i++)
                if (pCurrentInfo.Neighbours[i] == newNeighbour)
                {
                    flag = false;
                    break;
                }

            if (flag)
            {
                pCurrentInfo.Neighbours[pCurrentInfo.NeighboursCount] = newNeighbour;
                pCurrentInfo.NeighboursCount++;
            }
        }
        /// <summary>
        /// Treats the byte as one column of eight vertical pixels. Column is byteIndex % Width, the
        /// band starts at row (byteIndex / Width) * 8, and bit n (least significant first) marks
        /// band start + n. Example with Width 320: byteIndex 650 gives column 10 and rows from 16,
        /// and byte 0x05 sets (10,16) and (10,18). Out-of-area pixels are skipped, byteIndex
        /// advances by one, and the result tells whether any pixel was new.
        /// </summary>
        internal bool WriteRLEDecompressedByte(
            byte b,
            ref int byteIndex)
        {
            bool OutOfRange(int x, int y)
                => x < 0
                || y < 0
                || this.Width <= x
                || this.Height <= y;

            bool retVal = false;

            int x = byteIndex % this.Width;
            int y = (byteIndex / this.Width) * 8;

            for (int bit = 0; bit < 8; bit++)
            {
                int _y = y + bit;
                if (0 != (b & (1 << bit))
                    && !OutOfRange(x, _y))
                {
                    // Checked before SetPoint, because afterwards the key exists.
                    retVal = retVal || !pointMap.ContainsKey((x, _y));
                    SetPoint(x, _y);
                }
            }
            byteIndex = byteIndex + 1;
            return retVal;
        }
        /// <summary>
        /// Unpacks a report's bitmap fields into the overload below.
        /// </summary>
        internal bool DecompressBitmapData(THIDReport03 r) =>
            DecompressBitmapData(
                r.AddrOfBitmap,
                (ushort)r.BitmapDataLen,
                r.BitmapData);

        /// <summary>
        /// Feeds both frames of the bioblock into the line tracker at half scale. The second frame
        /// is processed only if the first is accepted, and the result is false when either is
        /// rejected.
        /// </summary>
        internal bool DrawDecryptedBioBlock(BioBlock bioblock)
        {
            bool DrawNaturasignPadV1Frame(
                int l,
                int x,
                int y,
                int z)
            {
                // Pressure must be within 1..254. A rejected frame leaves the last position
                // unchanged, so the next accepted frame on the same line joins to the older one.
                if (0 >= z) return false;
                if (255 <= z) return false;

                // A frame on a new line only records its position; a frame on the same line is
                // joined to the previous one by interpolating along whichever axis spans further.
                if (l == lastLineNumber)
                {
                    long dx = Math.Max(lastXPosition, x) - Math.Min(lastXPosition, x);
                    long dy = Math.Max(lastYPosition, y) - Math.Min(lastYPosition, y);

                    // Walks from the smaller x to the larger, excluding the far end. Example: from
                    // (10,5) to (14,7), dx 4 > dy 2, x runs 10..13 with y 5, 5.5, 6, 6.5, giving
                    // points (10,5), (11,5), (12,6), (13,6).
                    if (dx > dy)
                    {
                        int p1x, p2x, p1y, p2y;
                        if (this.lastXPosition < x)
                        {
                            p1x = this.lastXPosition;
                            p1y = this.lastYPosition;
                            p2x = x;
                            p2y = y;
                        }
                        else
                        {
                            p1x = x;
                            p1y = y;
                            p2x = this.lastXPosition;
                            p2y = this.lastYPosition;
                        }

                        for (double _x = p1x;
                            _x < p2x;
                            _x += STEP)
                            SetPoint(
                                (int)_x,
                                (int)linear(_x, p1x, p2x, p1y, p2y));
                    }
                    else
                    {
                        int p1x, p2x, p1y, p2y;
                        if (this.lastYPosition < y)
                        {
                            p1x = this.lastXPosition;
                            p1y = this.lastYPosition;
                            p2x = x;
                            p2y = y;
                        }
                        else
                        {
                            p1x = x;
                            p1y = y;
                            p2x = this.lastXPosition;
                            p2y = this.lastYPosition;
                        }

                        // Same walk along y, from the smaller y upward, with x interpolated
                        // between the two ends.
                        for (double _y = p1y; _y < p2y; _y += STEP)
                            SetPoint(
                                (int)linear(_y, p1y, p2y, p1x, p2x),
                                (int)_y);
                    }
                }
                lastLineNumber = l;
                lastXPosition = x;
                lastYPosition = y;

                return true;
            }

            // Straight-line value at t between (x0,y0) and (x1,y1); e.g. t 5 on (0,20)-(10,40)
            // gives 30. Equal x0 and x1 return the midpoint of y0 and y1 instead of dividing by
            // zero.
            double linear(
                double t,
                double x0,
                double x1,
                double y0,
                double y1)
            {
                if ((x1 - x0) == 0)
                    return (y0 + y1) / 2;

                return y0
                    + (((t - x0) * (y1 - y0))
                        / (x1 - x0));
            }

            // Raw bioblock coordinates are halved before plotting, whereas TabletImagePainter
            // draws them unscaled.
            return DrawNaturasignPadV1Frame(
                    bioblock.LineNumber1,
                    (int)(bioblock.X1 * 0.5f),
                    (int)(bioblock.Y1 * 0.5f),
                    bioblock.Z1)
                && DrawNaturasignPadV1Frame(
                    bioblock.LineNumber2,
                    (int)(bioblock.X2 * 0.5f),
                    (int)(bioblock.Y2 * 0.5f),
                    bioblock.Z2);
        }

        internal bool DecompressBitmapData(
            ushort AddrOfBitmap,
            ushort BitmapDataLen,
            byte[] BitmapData)
        {
            // Decodes at most 40 bytes starting at bitmap byte AddrOfBitmap; a longer length
            // throws ArgumentException.
            if (40 < BitmapDataLen)
                throw new ArgumentException(
                    "DecompressBitmapData:  " +
                    "BitmapDataLen must be lees than 40");

            bool retVal = false;

            int i = 0, bitmapByteIndex = (int)AddrOfBitmap;
            while (i < BitmapDataLen)
            {
                byte b = BitmapData[i];
                // A zero byte is a skip: the following byte is added to the bitmap position and
                // nothing is drawn. Example at address 100: bytes 00 05 81 skip to 105, then 0x81
                // sets bits 0 and 7 in that column and moves to 106.
                if (0 == b)
                {
                    // zero squeezing
                    i = i + 1;
                    bitmapByteIndex += BitmapData[i];
                }
                else // RLE (Run Length Encoded) bitmap
                if (WriteRLEDecompressedByte(b, ref bitmapByteIndex))
                    retVal = true;
                // Moves past the single data byte, or past the skip count after a zero.
                i = i + 1;
            }

            return retVal;
        }

        /// <summary>
        /// One smoothing pass in queue order, updating xr/yr in place, so points later in the queue
        /// already see their earlier neighbours' new positions. Neighbour terms are added only when
        /// a point has at least two neighbours; with fewer, the average reduces to the point's own
        /// current position.
        /// </summary>
        private void InternalSmoothPointInfo()
        {
            var size = Count;

            #region Smooth Points following the segments' tangents

            pointQueue.Fold(
                unit,
                (s, PPoint) =>
                {
                    bool doSplineInterpolation;

                    // Mirrored terms are used only when the point and every neighbour have exactly
                    // two neighbours. Each neighbour's other neighbour is reflected through it and
                    // added at weight 0.5. Example on a row at x 3..7, smoothing x=5: 0.2*5+4+6 =
                    // 11 over 2.2, plus mirrors 5 and 5 at 0.5 each gives 16 over 3.2 = 5, so a
                    // straight run keeps its place.
                    doSplineInterpolation = HasTwoNeighbours(PPoint);

                    double smX = POINT_OWN_WEIGHT * PPoint.xr;
                    double smY = POINT_OWN_WEIGHT * PPoint.yr;
                    double denominator = POINT_OWN_WEIGHT;

                    if (PPoint.NeighboursCount > 1)
                        for (int ni = 0; ni < PPoint.NeighboursCount; ni++)
                        {
                            TSmoothPoint PNeighbour = PPoint.Neighbours[ni];
                            doSplineInterpolation = doSplineInterpolation && HasTwoNeighbours(PNeighbour);
                            smX += PNeighbour.xr;
                            smY += PNeighbour.yr;
                            denominator += 1.0;
                        }

                    if (doSplineInterpolation)
                    {
                        for (int ni = 0; ni < PPoint.NeighboursCount; ni++)
                        {
                            TSmoothPoint PNeighbour2 = PPoint.Neighbours[ni];
                            TSmoothPoint backPoint = GetOtherNeighbour(PNeighbour2, PPoint);

                            if (backPoint != null)
                            {
                                smX += Mirror(backPoint.xr, PNeighbour2.xr) * MIRRORED_OWN_WEIGHT;
                                smY += Mirror(backPoint.yr, PNeighbour2.yr) * MIRRORED_OWN_WEIGHT;
                                denominator += MIRRORED_OWN_WEIGHT;
                            }
                        }
                    }

                    smX /= denominator;
                    smY /= denominator;

                    // Clamped against the integer origin xi/yi, not the previous xr/yr, so
                    // repeated passes cannot drift more than 1.5 from the pixel.
                    smX = LimitMove(PPoint.xi, smX);
                    smY = LimitMove(PPoint.yi, smY);

                    PPoint.xr = smX;
                    PPoint.yr = smY;

                    return unit;
                });
            #endregion
        }

        /// <summary>
        /// Builds neighbour links, then runs the smoothing pass GLOBAL_SMOOTHING_ITERATIONS times,
        /// which is once.
        /// </summary>
        internal void SmoothPointList(bool completely)
        {
            // With completely false only points added since the previous call get new neighbour
            // links; smoothing still runs over every point.
            previousSmoothingIndex = completely
                ? 0
                : previousSmoothingIndex;

            #region Find closest neighbors for each point
            var updates =
                pointQueue
                    .ToSeq()
                    .Skip(previousSmoothingIndex)
                    .Fold(unit,
                        (u, PPInfo) =>
                        {
                            int x = PPInfo.xi;
                            int y = PPInfo.yi;

                            // Visits the 8-connected cells around the integer position, clipped to
                            // the area. Links go both ways, so older points also gain links to new
                            // ones.
                            for (int dx = Math.Max(0, x - 1);
                                dx <= Math.Min(x + 1, Width - 1);
                                dx++)
                                for (int dy = Math.Max(0, y - 1);
                                    dy <= Math.Min(y + 1, Height - 1);
                                    dy++)
                                    if (x != dx || y != dy)
                                        if (GetAssignedAt(dx, dy))
                                            if (GetPoint(dx, dy) is { } NHBRInfo)
                                            {
                                                AddToSet(PPInfo, NHBRInfo);
                                                AddToSet(NHBRInfo, PPInfo);
                                            }

                            return unit;
                        });
            // The next incremental call starts after the points just linked.
            previousSmoothingIndex = Count;
            #endregion

            var numIterations = GLOBAL_SMOOTHING_ITERATIONS;

            for (int iteration = 1;
                iteration <= numIterations;
                iteration++)
                InternalSmoothPointInfo();
        }

        /// <summary>
        /// Exactly two neighbours marks a point inside a thin stroke, not an end or a junction.
        /// </summary>
        internal static bool HasTwoNeighbours(TSmoothPoint point)
        {
            return 0x2 == point.NeighboursCount;
        }

        /// <summary>
        /// Reflects r through at: r 7 at 6 gives 5.
        /// </summary>
        internal static double Mirror(
            double r,
            double at)
        {
            return at + (at - r);
        }

        /// <summary>
        /// Clamps r into [i - 1.5, i + 1.5]; e.g. i 10, r 12 gives 11.5.
        /// </summary>
        internal static double LimitMove(
            double i,
            double r)
        {
            if (r < i - PointSmoother.POINT_MOVE_LIMIT)
                return i - PointSmoother.POINT_MOVE_LIMIT;

            if (r > i + PointSmoother.POINT_MOVE_LIMIT)
                return i + PointSmoother.POINT_MOVE_LIMIT;

            return r;
        }

        /// <summary>
        /// Returns the last neighbour that is not notThisOne, or null if there is none; for a point
        /// with exactly two neighbours this is the other one.
        /// </summary>
        internal static TSmoothPoint GetOtherNeighbour(
            TSmoothPoint point,
            TSmoothPoint notThisOne)
        {
            TSmoothPoint otherNeighbour =
                null;

            for (int i = 0; i < point.NeighboursCount; i++)
                if (point.Neighbours[i] != notThisOne)
                    otherNeighbour = point.Neighbours[i];

            return otherNeighbour;
        }
    }

    /// <summary>
    /// Rendering settings that default to line width 1.0, a blue line, a transparent background,
    /// aspect ratio kept and centred. Colours are stored as SKColor and converted to and from
    /// System.Drawing.Color on each access.
    /// </summary>
    internal class ReadSignatureImageOptions : IReadSignatureImageOptions
    {
        private ReadSignatureImageOptions() { }

        internal static ReadSignatureImageOptions Of() => new ReadSignatureImageOptions();

        private double _radialFactor = 1.0;

        public double LineWidth
        {
            get => _radialFactor;
            set => _radialFactor = value;
        }

        public Color LineColor
        {
            get => this.skLineColor.ToDrawingColor();
            set => this.skLineColor = value.ToSKColor();
        }

        public Color BackgroundColor
        {
            get => this.skBackgroundColor.ToDrawingColor();
            set => this.skBackgroundColor = value.ToSKColor();
        }

        internal SKColor skLineColor = SKColors.Blue;
        internal SKColor skBackgroundColor = SKColors.Transparent;

        private ResizeOptions
            resizeOptions = ResizeOptions.KeepAspectRatio;

        public ResizeOptions ResizeOptions
        {
            get => resizeOptions;
            set
            {
                if (resizeOptions == value)
                    return;
                resizeOptions = value;
            }
        }

        private Alignments
            alignments = Alignments.Centered;

        public Alignments Alignment
        {
            get => alignments;
            set
            {
                if (alignments == value)
                    return;
                alignments = value;
            }
        }
    }

    /// <summary>
    /// Keeps the latest signature bitmap behind a lock and calls newPoints, then signImgChanged,
    /// whenever an image is set.
    /// </summary>
    internal class TabletImagePainter
    {
        readonly object
            signatureBitmapLock = new object();

        Option<Bitmap> _tabletSignatureImage;

        internal TabletImagePainter(
            Action signImgChanged,
            Action newPoints)
        {
            this.signImgChanged = signImgChanged;
            this.newPoints = newPoints;
        }

        readonly Action signImgChanged, newPoints;

        /// <summary>
        /// A null bitmap keeps the current image but still raises both callbacks, which run after
        /// the lock is released.
        /// </summary>
        internal void SetSignatureImageAndRaiseEvents(
            Bitmap bitmap)
        {
            lock (signatureBitmapLock)
            {
                Optional(bitmap)
                    .IfSome(x => _tabletSignatureImage = x);
            }
            RaiseEvents();
        }

        internal Option<SKImage> GetImage() =>
            _tabletSignatureImage
            .Map(SkiaSharp.Views.Desktop.Extensions.ToSKImage);

        /// <summary>
        /// Per-report sequence number passed to ProcessBiometricFrames, incremented once per Draw
        /// call.
        /// </summary>
        int reportCounter;

        /// <summary>
        /// Stores the report's two frames (BioData: line, x, y, pressure of each) and draws the
        /// segment between them when the pen touches; the image grows to hold the new point.
        /// </summary>
        internal Error Draw(BioDataFrames frames, TabletPc.BioMatrix matrix)
        {
            var b = matrix.BioData;
            frames.ProcessBiometricFrames(new BioBlock(b[0], b[1], b[2], b[3], b[4], b[5], b[6], b[7]), reportCounter++);
            // Frames are recorded even without pen contact; drawing needs a positive pressure in
            // at least one frame.
            if (b[3] <= 0 && b[7] <= 0)
                return Error.SUCCESS;
            Bitmap image;
            lock (signatureBitmapLock)
            {
                var old = _tabletSignatureImage.IfNoneUnsafe(() => null!);
                // The bitmap grows to the larger x and y plus 2 but never shrinks, starting from
                // 1x1 when there is no previous image. Example: old 100x50, x 120 and 118, y 30
                // and 31 gives 122x50, so a new bitmap is made and the old one is copied at the
                // origin.
                var (width, height) = (Math.Max(Math.Max(b[1], b[5]) + 2, old?.Width ?? 1), Math.Max(Math.Max(b[2], b[6]) + 2, old?.Height ?? 1));
                // At the same size the old bitmap is reused and drawn onto directly.
                image = old != null && old.Width == width && old.Height == height ? old : new Bitmap(width, height);
                using var g = Graphics.FromImage(image);
                if (old != null && image != old)
                    g.DrawImageUnscaled(old, 0, 0);
                using var pen = new Pen(Color.Blue, 2);
                g.DrawLine(pen, b[1], b[2], b[5], b[6]);
            }
            // Called after the lock is released; it takes the lock again to store the image.
            SetSignatureImageAndRaiseEvents(image);
            return Error.SUCCESS;
        }

        void RaiseEvents()
        {
            newPoints();
            signImgChanged();
        }
    }


}
