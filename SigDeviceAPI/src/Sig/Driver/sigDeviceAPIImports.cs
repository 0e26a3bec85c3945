/*
 * Holds the driver's process-wide static state and the helpers around it. State and DeviceState
 * keep device details, crypto material, listeners, the active image and report processors, and the
 * default line settings. EventState raises signature and input events on background tasks and runs
 * a timer that raises SignFinished after a quiet period. SetSignRectangle scales a signing
 * rectangle and corrects its scroll offsets, TaskCollection keeps references to started event
 * tasks, and TransferBlocks packs a buffer into 65-byte write blocks and reads their headers back.
 */
namespace Sig.Driver
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using HidSharp;
    using LanguageExt;
    using NLog;
    using NLog.Config;
    using NLog.Targets;
    using PemUtils;
    using Sig.DeviceAPI;
    using static LanguageExt.Prelude;
    using Color = System.Drawing.Color;
    using Rectangle = System.Drawing.Rectangle;

    internal static class DeviceState
    {
        internal static DeviceProperties DeviceProperties;
        internal static USBDeviceInfo USBDeviceInfo { get; set; }

        /// <summary>
        /// &amp;&amp; binds before ||, so this is true whenever a tablet device is set, and
        /// otherwise only when USB info exists and reports that it cannot encrypt.
        /// </summary>
        internal static bool CannotEncrypt()
        {
            return State.SetTabletDevice != null || USBDeviceInfo != null && USBDeviceInfo.CannotEncrypt();
        }
    }

    internal static class State
    {
        internal static System.Security.Cryptography.RSAParameters privateNotaryKey;

        internal static System.Security.Cryptography.RSA customRSA;
        internal static System.Security.Cryptography.X509Certificates.X509Certificate2 customCertificate;
        internal static Option<string> driverCertPath;

        internal static Bitmap SignBackground { get; set; }
        internal static SetSignRectangle SetSignRectangle { get; set; }
        internal static bool SetBgImgDocSign { get; set; }

        internal static BWRenderer BwRenderer { get; set; }

        internal static ButtonListener ButtonListener { get; set; }
        internal static PenListener PenListener { get; set; }

        internal static ContinuousScrollListener ContinuousScrollListener { get; set; }

        internal static bool SwSign { get; set; }
        internal static byte[] PreHashSWEncryptedRandomNumber { get; set; }
        internal static byte[] SwEncryptedAESKey { get; set; }
        internal static byte[] SignedDocHash { get; set; }
        internal static BioDataFrames BioDataFrames { get; set; }

        private static readonly object comLock = new object();

        /// <summary>
        /// Exposes one lock object so callers can serialize on it.
        /// </summary>
        internal static object ComLock => comLock;

        internal static ImageProcessor ImageProcessor { get; set; }
        internal static PadReportProcessor reportProcessor { get; set; }

        /// <summary>
        /// Defaults match PadImageProcessor's initial radial factor and colour.
        /// </summary>
        internal static double RadialFactor { get; set; } = 1.5;
        internal static Color LineColor { get; set; } = Color.Blue;

        internal static bool shallStamp = true;

        /// <summary>
        /// None when no tablet runner is set.
        /// </summary>
        internal static Option<TabletPc.SignatureRectangleForm> SignatureRectangleForm =>
            tabletRunner.Map(x => x.Form);

        internal static string SetTabletDevice;
        internal static Option<TabletPc.Runner> tabletRunner;
        internal static TabletReportProcessor tabletReportProcessor;
    }

    internal static class EventState
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        internal static bool IsSignFinishedEnabled { get; set; } = true;
        internal static int SignFinishedMillisecondsTimeout { get; set; } = 3000;

        internal static System.Diagnostics.Stopwatch SignFinishedWatch = new System.Diagnostics.Stopwatch();

        internal static bool IsSignFinishedDisabled() => !IsSignFinishedEnabled;
        /// <summary>
        /// True once the watch has run longer than the timeout, e.g. 3001 ms against 3000. A watch
        /// that was never started reads 0 and never times out.
        /// </summary>
        internal static bool IsTimedOut() => SignFinishedMillisecondsTimeout < SignFinishedWatch.ElapsedMilliseconds;

        internal static event EventHandler SignStarted;
        internal static event EventHandler SignFinished;
        internal static event EventHandler<ButtonEventArgs> ButtonEvent;
        public static event EventHandler<PenEventArgs> PenEvent;

        internal static CancellationTokenSource CancellationTokenSource;
        internal static Task SignFinishedTask;

        /// <summary>
        /// Handlers run on a new task tracked by TaskCollection, so the raising thread doesn't
        /// wait. SignStarted and SignFinished always pass a null sender and empty args, whatever
        /// was given.
        /// </summary>
        internal static void InvokeSignStarted(object sender, EventArgs e)
        {
            TaskCollection.StartNew(() => SignStarted?.Invoke(null, EventArgs.Empty));
        }

        internal static void InvokeSignFinished(object sender, EventArgs e)
        {
            TaskCollection.StartNew(() => SignFinished?.Invoke(null, EventArgs.Empty));
        }

        /// <summary>
        /// Forwards the original sender and arguments.
        /// </summary>
        internal static void InvokeButtonEvent(object sender, ButtonEventArgs e)
        {
            TaskCollection.StartNew(() => ButtonEvent?.Invoke(sender, e));
        }

        internal static void InvokePenEvent(object sender, PenEventArgs e)
        {
            TaskCollection.StartNew(() => PenEvent?.Invoke(sender, e));
        }

        /// <summary>
        /// Shaped as an EventHandler so it can be subscribed to events that should restart the
        /// quiet period.
        /// </summary>
        internal static void RestartSignFinishedWatch(object sender, EventArgs args)
        {
            SignFinishedWatch.Restart();
        }

        internal static void CancelSignFinishedTask()
        {
            CancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Any pending timer is cancelled first. When the feature is disabled, no new timer
        /// replaces it.
        /// </summary>
        internal static void CancelAndAssignSignFinishedTask()
        {
            CancelSignFinishedTask();

            if (IsSignFinishedDisabled()) return;

            CancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = CancellationTokenSource.Token;

            SignFinishedTask = Task.Run(() =>
            {
                // Polls until the shared watch exceeds the timeout, this timer is cancelled, or
                // the feature is turned off. Elapsed time counts from the watch's last restart,
                // not from this call.
                SpinWait.SpinUntil(() => IsTimedOut() || isCancellationRequested() || IsSignFinishedDisabled());

                // Cancellation or disabling wins over a timeout reached at the same moment.
                if (isCancellationRequested() || IsSignFinishedDisabled())
                {
                    logger.Debug("SignFinished task was cancelled.");
                    return;
                }

                if (IsTimedOut())
                {
                    InvokeSignFinished(null, EventArgs.Empty);
                }

                bool isCancellationRequested() => cancellationToken.IsCancellationRequested;
            }, cancellationToken);
        }
    }

    internal class SetSignRectangle
    {
        internal int Column { get; }
        internal int Row { get; }
        internal int Width { get; }
        internal int Height { get; }
        internal bool Extended { get; }
        internal int ScrollX { get; }
        internal int ScrollY { get; }
        internal SignRectOption SignRectOption { get; }

        /// <summary>
        /// Resized values multiply and then truncate, e.g. factor 1.5 with Column 101 gives 151.
        /// </summary>
        internal double ResizeFactorX { get; set; } = 1;
        internal double ResizeFactorY { get; set; } = 1;
        internal int ResizedColumn => (int)(ResizeFactorX * Column);
        internal int ResizedRow => (int)(ResizeFactorY * Row);
        internal int ResizedWidth => (int)(ResizeFactorX * Width);
        internal int ResizedHeight => (int)(ResizeFactorY * Height);

        private int ScrollCorrectScrollX()
        {
            // With FromRight, the growth in width is taken off ScrollX: Width 200 at factor 1.5
            // becomes 300, so ScrollX 500 becomes 400.
            if (SignRectScrollCorrect.HasFlag(SignRectScrollCorrect.FromRight))
            {
                return ScrollX - (ResizedWidth - Width);
            }

            return ScrollX;
        }

        internal int GetResizedScrollX(int dispWidth)
        {
            var correctedScrollX = ScrollCorrectScrollX();
            // Clamped to 0..dispWidth-Width using the unresized Width, so a display narrower than
            // Width gives 0. E.g. dispWidth 800 and Width 200 cap the result at 600.
            return Math.Max(0, Math.Min(correctedScrollX, dispWidth - Width));
        }

        private int ScrollCorrectScrollY()
        {
            if (SignRectScrollCorrect.HasFlag(SignRectScrollCorrect.FromTop))
            {
                // With FromTop, the growth in height is added to ScrollY.
                return ScrollY + (ResizedHeight - Height);
            }

            return ScrollY;
        }

        internal int GetResizedScrollY(int dispHeight)
        {
            var correctedScrollY = ScrollCorrectScrollY();
            // Clamped to Height..dispHeight. Max is applied last, so a display shorter than Height
            // yields Height.
            return Math.Max(Height, Math.Min(correctedScrollY, dispHeight));
        }

        private SignRectScrollCorrect SignRectScrollCorrect { get; }

        internal SetSignRectangle(int column, int row, int width, int height, bool extended, int scrollX, int scrollY,
            SignRectOption option, SignRectScrollCorrect scrollCorrect)
        {
            Row = row;
            Column = column;
            Width = width;
            Height = height;
            Extended = extended;
            ScrollX = scrollX;
            ScrollY = scrollY;
            SignRectOption = option;
            SignRectScrollCorrect = scrollCorrect;
        }

        internal Rectangle GetRectangle()
        {
            return new Rectangle(ResizedColumn, ResizedRow, ResizedWidth, ResizedHeight);
        }
    }

    internal static class TaskCollection
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static System.Collections.Concurrent.ConcurrentQueue<Task> tasks =
            new System.Collections.Concurrent.ConcurrentQueue<Task>();

        private static readonly object tasksLock = new object();

        /// <summary>
        /// Each dequeued task is dropped if it has completed and re-queued at the back if it is
        /// still running.
        /// </summary>
        internal static void PruneCompletedTasks()
        {
            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks.TryDequeue(out var task))
                {
                    if (task.IsCompleted)
                    {
                        logger.Debug("A task is completed.");
                    }
                    else
                    {
                        logger.Debug("A task is busy.");
                        tasks.Enqueue(task);
                    }
                }
            }
        }

        private static void EnqueueTask(Task t)
        {
            // The lock keeps concurrent enqueue-and-prune calls from interleaving their dequeue
            // and re-enqueue steps.
            lock (tasksLock)
            {
                tasks.Enqueue(t);
                PruneCompletedTasks();
            }
        }

        internal static void StartNew(Action action)
        {
            // Starts the action at once and keeps its task for tracking.
            EnqueueTask(Task.Factory.StartNew(action));
        }
    }

    internal class TransferBlocks
    {
        private const byte CMD_DIRECT_WRITE_TO_BUF = 0x37;
        private const int blockSize = 65;
        private const int maxBlockPayload = 59;
        private const int addressOffset = 2;
        private const int lengthOffset = 5;

        private static long GetRemaining(MemoryStream stream)
        {
            return stream.Length - stream.Position;
        }

        /// <summary>
        /// Each 65-byte block holds 0x00, command 0x37, a 3-byte source offset, a length byte and a
        /// 59-byte payload zero-padded after the data. E.g. 130 bytes give blocks at offsets 0, 59
        /// and 118 with lengths 59, 59 and 12, 195 bytes in all. The source is rewound first and
        /// left at its end, and an empty source yields an empty stream.
        /// </summary>
        public static MemoryStream ToTransferBlocks(MemoryStream dataStream)
        {
            dataStream.Seek(0, SeekOrigin.Begin);
            MemoryStream transferStream = new MemoryStream();
            while (0 < GetRemaining(dataStream))
            {
                transferStream.WriteByte(0x00);
                transferStream.WriteByte(CMD_DIRECT_WRITE_TO_BUF);
                // Keeps the first three bytes of BitConverter's encoding of the position, which
                // are the low 24 bits on little-endian hosts.
                byte[] offset = BitConverter.GetBytes(dataStream.Position);
                transferStream.Write(offset, 0, 3);
                long dataLen = Math.Min(maxBlockPayload, GetRemaining(dataStream));
                transferStream.WriteByte((byte)dataLen);
                byte[] outBuf = new byte[maxBlockPayload];
                dataStream.Read(outBuf, 0, (int)dataLen);
                transferStream.Write(outBuf, 0, outBuf.Length);
            }

            return transferStream;
        }

        private static long GetOffset(long blockIndex)
        {
            return blockIndex * blockSize;
        }

        private static long GetAddressOffset(long blockIndex)
        {
            return addressOffset + GetOffset(blockIndex);
        }

        private static long GetLengthOffset(long blockIndex)
        {
            return lengthOffset + GetOffset(blockIndex);
        }

        /// <summary>
        /// The fourth byte stays zero, so the 24-bit value is widened to 32 bits.
        /// </summary>
        private static uint ReadU24(MemoryStream transferStream)
        {
            byte[] bytes = new byte[4];
            transferStream.Read(bytes, 0, 3);
            return BitConverter.ToUInt32(bytes, 0);
        }

        public static long GetBlockIndex(MemoryStream transferStream)
        {
            return transferStream.Position / TransferBlocks.blockSize;
        }

        /// <summary>
        /// The block is worked out from the current position, so the stream must already point into
        /// the wanted block. The position ends just after the address, still inside that block, so
        /// ReadLength can follow.
        /// </summary>
        public static uint ReadAddress(MemoryStream transferStream)
        {
            long index = GetBlockIndex(transferStream);
            transferStream.Seek(GetAddressOffset(index), SeekOrigin.Begin);
            return ReadU24(transferStream);
        }

        public static long GetNumberOfBlocks(MemoryStream transferStream)
        {
            return transferStream.Length / TransferBlocks.blockSize;
        }

        public static bool IsLastBlock(MemoryStream transferStream)
        {
            long blocksTotal = GetNumberOfBlocks(transferStream);
            long blockIndex = GetBlockIndex(transferStream);
            return blocksTotal == 1 + blockIndex;
        }

        /// <summary>
        /// Only the last block can be short, so any other block reports the full 59 without moving
        /// the stream. For the last block the stored length byte is read, leaving the position at
        /// the start of its payload.
        /// </summary>
        public static uint ReadLength(MemoryStream transferStream)
        {
            if (IsLastBlock(transferStream))
            {
                long index = GetBlockIndex(transferStream);
                transferStream.Seek(GetLengthOffset(index), SeekOrigin.Begin);
                return (uint)transferStream.ReadByte();
            }
            else //if not last block
            {
                return TransferBlocks.maxBlockPayload;
            }
        }
    }
}
