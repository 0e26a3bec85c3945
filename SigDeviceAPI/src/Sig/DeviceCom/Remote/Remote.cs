/*
 * Exchanges framed messages over TCP. Requests go out through a socket, or through an injected
 * send delegate. Incoming chunks are joined with any leftover bytes, split into frames by
 * Reply.Of, and dispatched by Duplex. Each frame is a 34-byte TPackageHead followed by its
 * payload. Frames with type 1 are events and are routed by the function id in the low byte of the
 * message id. Other frames go to the callback registered under their message id, which is how
 * SendAndReceive blocks for an answer. Connect swaps the socket and cancellation source together,
 * and receive errors trigger a reconnect.
 */
using LanguageExt;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using static LanguageExt.Prelude;
using NLog;
using NLog.Common;
using NLog.Layouts;
using NLog.Targets;

namespace Sig.DeviceCom.Remote
{
    /// <summary>
    /// The layout attribute does not drive serialization. ToArray and Of write and read the fields
    /// explicitly in declaration order: 2+2+4+4+4+2 bytes, then four 4-byte timestamps, 34 bytes in
    /// all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    class TPackageHead
    {
        internal UInt16 utype;
        internal UInt16 uVersion;
        internal UInt32 ulMessageID;
        internal UInt32 uDataLen;
        internal UInt32 uPackLen;
        internal UInt16 uPackageID;

        internal int packLen => (int)uPackLen;
        /// <summary>
        /// The packet type and the function id of an event, as the Citrix channel reports them.
        /// </summary>
        internal UInt16 dwEvent_Type => utype;
        /// <summary>
        /// Keeps only the low 8 bits of the message id, the same bits that Message.funcId converts
        /// to a TFunctionID.
        /// </summary>
        internal UInt32 dwEvent_Mask => ulMessageID & 0xFF;
        /// <summary>
        /// The array always has four entries, so the serialized header length is fixed. Changing
        /// the count changes Size and every frame boundary that Reply.Of computes.
        /// </summary>
        internal UInt32[] ulTimeStamps = new UInt32[4];

        /// <summary>
        /// BinaryWriter emits little-endian values in the same order that Of reads them back, so
        /// the two methods must change together.
        /// </summary>
        internal byte[] ToArray()
        {
            MemoryStream msPack = new();
            BinaryWriter bwPack = new(msPack);

            bwPack.Write(utype);
            bwPack.Write(uVersion);
            bwPack.Write(ulMessageID);
            bwPack.Write(uDataLen);
            bwPack.Write(uPackLen);
            bwPack.Write(uPackageID);
            foreach (var ts in ulTimeStamps)
            {
                bwPack.Write(ts);
            }
            return msPack.ToArray();
        }

        /// <summary>
        /// Returns None when the buffer is shorter than Size or a read throws. Bytes after the
        /// header are ignored, so a buffer holding several frames can be passed whole.
        /// </summary>
        internal static Option<TPackageHead> Of(byte[] octets) =>
            from x in Some(octets)
                .Filter(_ => Size <= _.Length)
            from head in Try(() =>
            {
                var br = new BinaryReader(new MemoryStream(x));
                var r = new TPackageHead
                {
                    utype = br.ReadUInt16(),
                    uVersion = br.ReadUInt16(),
                    ulMessageID = br.ReadUInt32(),
                    uDataLen = br.ReadUInt32(),
                    uPackLen = br.ReadUInt32(),
                    uPackageID = br.ReadUInt16()
                };
                for (var i = 0; i < r.ulTimeStamps.Length; i++)
                    r.ulTimeStamps[i] = br.ReadUInt32();
                return r;
            }).ToOption()
            select head;

        internal static Option<TPackageHead> Of(List<byte> bytes)
            => Of(bytes.ToArray());

        /// <summary>
        /// Computed by serializing an empty header on every access, which gives 34.
        /// </summary>
        internal static int Size => new TPackageHead().ToArray().Length;
    }
    [Obsolete("For testing.")]
    public class StateObject
    {
        public Socket? workSocket;
        public const int BufferSize = 2048;
        public byte[] buffer = new byte[BufferSize];
        public List<byte> FullPacketbuffer = new();
        public StringBuilder sb = new();
    }

    class Message
    {
        /// <summary>
        /// The value expected in the 16-bit uVersion field at byte offset 2 of every frame.
        /// Reply.Of uses it to find where a frame starts.
        /// </summary>
        internal const UInt16 TCP_CYTRIX_Version = 10001;

        protected readonly TPackageHead head;

        protected Message(TPackageHead head)
        {
            this.head = head;
        }

        internal uint messageId => head.ulMessageID;

        /// <summary>
        /// Low byte of the message id, so ids that differ only above bit 7 map to the same
        /// function.
        /// </summary>
        internal TFunctionID funcId => (TFunctionID)(messageId & 0xFF);
    }

    partial class Reply : Message
    {
        public readonly Seq<byte> payload;

        private Reply(TPackageHead head, Seq<byte> payload) : base(head)
        {
            this.payload = payload;
        }

        internal static Reply Of(TPackageHead head, Seq<byte> payload) =>
            new Reply(head, payload);

        internal static Seq<Reply> Of(byte[] many) => Of(many, out _);

        /// <summary>
        /// Parses back-to-back frames from the start of the buffer. At each position it checks the
        /// version field and drops one byte on a mismatch. A frame is taken only when a full header
        /// parses and uPackLen does not exceed the bytes left; otherwise the loop stops and the
        /// rest stays unparsed.
        /// </summary>
        private static Seq<Reply> Of(byte[] many, out int consumed)
        {
            Seq<byte> copy = many.ToSeq();
            Seq<Reply> acc = Seq<Reply>();
            // Reading the version at offset 2 needs four bytes, hence "more than three".
            while (3 < copy.Length)
            {
                var tcp_cytrix_version = BitConverter.ToInt16(copy.ToArray(), 2);
                if (TCP_CYTRIX_Version != tcp_cytrix_version)
                {
                    copy = copy.Skip(1);
                    continue;
                }

                var iter = TPackageHead.Of(copy.ToArray())
                    .Bind(head =>
                    {
                        // An incomplete frame ends parsing here, so its bytes can wait for the
                        // next fragment.
                        if (head.uPackLen > copy.Length)
                            return Option<Unit>.None;

                        copy = copy.Skip(TPackageHead.Size);

                        // uDataLen includes the header: a uDataLen of 42 leaves 42 - 34 = 8
                        // payload bytes. Take returns fewer if fewer remain.
                        var due = (int)(head.uDataLen - (uint)TPackageHead.Size);
                        var payload = copy.Take(due);
                        copy = copy.Skip(payload.Length);

                        acc = acc.Add(new Reply(head, payload));

                        return Some(unit);
                    });
                if (iter.IsNone)
                    break;
            }

            consumed = many.Length - copy.Length;
            return acc;
        }

        /// <summary>
        /// Split up when they contain more than one reply and possibly fragments of another.
        /// </summary>
        /// <param name="fragments">
        /// I'm not using sockets that necessarily turns in automatically the full reply
        /// when it is done.
        /// </param>
        /// <returns>Received Replies</returns>
        internal static (Seq<Reply>, byte[]) Of(Seq<byte[]> fragments)
        {
            // Fragments are concatenated in order before parsing, so a frame split across two
            // reads is reassembled.
            MemoryStream m =
                fragments.Fold(
                    new MemoryStream(),
                    (MemoryStream s, byte[] next) =>
                        {
                            s.Write(next, 0, next.Length);

                            return s;
                        });

            var rr = Of(m.ToArray(), out var rrBytes);

            // Everything after the consumed replies becomes the tail; bytes skipped during
            // resync are counted as consumed.
            var tail_sz = (int)(m.Length - rrBytes);
            m.Seek(rrBytes, SeekOrigin.Begin);
            byte[] tail = new byte[tail_sz];
            m.Read(tail, 0, tail_sz);

            return (rr, tail);
        }

        internal bool IsEvent
        {
            // Type 1 marks an unsolicited event. Any other type is treated as an answer and routed
            // by message id.
            get => 1 == head.utype;
        }

        /// <summary>
        /// Lets a Reply be used directly in a switch, as HandleEvent does. Gives the same value as
        /// funcId.
        /// </summary>
        public static implicit operator TFunctionID (Reply x)
            => (TFunctionID)(int)(x.messageId & 0xFF);
    }

    class Duplex : IDisposable
    {
        private const int maxNumberOfCallbacks = 1000;
        /// <summary>
        /// Handler for data events. While it is None, data events are parsed and then dropped.
        /// </summary>
        internal Option<DataReceived> DataReceived;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly object callbacksLock = new();
        private readonly IPEndPoint endPoint;
        internal Socket socket;

        // By messageID
        private Map<uint, Callback> _callbacks = Map<uint, Callback>();
        /// <summary>
        /// Message ids in registration order, used to evict the oldest callback once more than
        /// maxNumberOfCallbacks are held.
        /// </summary>
        private Que<uint> _messageIds = Que<uint>.Empty;

        internal event Action DeviceRemoved = () => { };
        private CancellationTokenSource cts = new();
        /// <summary>
        /// Bytes from earlier reads that did not yet form a complete frame. They are prepended to
        /// the next chunk.
        /// </summary>
        private byte[] tail = System.Array.Empty<byte>();

        private Duplex(IPEndPoint endPoint)
        {
            this.endPoint = endPoint;
            socket = new Socket(
                AddressFamily.InterNetwork,
                SocketType.Stream,
                ProtocolType.Tcp);
        }

        /// <summary>
        /// For a subclass that owns its connection: requests go out through send.
        /// </summary>
        protected Duplex(Send send) : this(new IPEndPoint(IPAddress.Loopback, 8888))
            => this.send = send;

        /// <summary>
        /// When set, Send routes every request through this delegate and never touches the socket.
        /// </summary>
        private readonly Send? send;

        internal static Duplex Of()
            => Of(new IPEndPoint(IPAddress.Loopback, 8888));

        /// <summary>
        /// The result of Connect is not checked. A Duplex is returned even if connecting failed,
        /// and Send then returns false until a later Connect succeeds.
        /// </summary>
        internal static Duplex Of(IPEndPoint endPoint)
        {
            Duplex r = new Duplex(endPoint);
            r.Connect();

            return r;
        }

        internal bool Send(Request request)
        {
            if (send != null) return send(request);
            if (!socket.Connected) return false;

            return
                Try(() => socket.Send(request))
                .Match(_ => true, false);
        }

        private bool Connect()
        {
            // Starts an asynchronous connect and blocks for up to 15 seconds. Returns true only if
            // the callback completed EndConnect and started the receive loop before the wait
            // ended.
            bool iterWaitTimeout()
            {
                // Waiting for the async reply to set this.
                ManualResetEvent mre = new(false);
                var success = false;
                // In the lambda referencing TDuplex. Needs to be captureable variable
                Action<IAsyncResult> onConnect = delegate(IAsyncResult ar)
                {
                    try
                    {
                        var s = (Socket?)ar.AsyncState;
                        s?.EndConnect(ar);

                        // Start receive only happens here when connected
                        ReceiveLoop.Of(
                            socket,
                            Receive,
                            cts.Token,
                            (e) =>
                            {
                                // WSAEWOULDBLOCK
                                if (e.NativeErrorCode.Equals(10035))
                                    return;

                                // Any receive error other than 10035 rebuilds the socket through
                                // Connect.
                                Connect();
                            });
                        success = true;
                    }
                    catch (Exception e) { logger.Error(e); }
                    finally { mre.Set(); }
                };

                socket.BeginConnect(endPoint, new AsyncCallback(onConnect), socket);
                mre.WaitOne(TimeSpan.FromSeconds(15));

                return success;
            }

            return
                Try(() =>
                {
                    // We should be able to skip it, but longer initialisations make it necessary.
                    if (socket.Connected) return true;

                    // New socket, so the call back will only affect this scope.
                    cts.Cancel();
                    // Cancelling the previous token first stops the old receive loop before its
                    // socket is disposed. A fresh token and socket are then paired for the new
                    // loop.
                    socket.Dispose();
                    cts = new();
                    socket = new Socket(
                        AddressFamily.InterNetwork,
                        SocketType.Stream,
                        ProtocolType.Tcp);
                    // NoDelay sends small requests without Nagle buffering, and a send blocks for
                    // at most 1000 ms.
                    socket.NoDelay = true;
                    socket.SendTimeout = 1000;

                    return iterWaitTimeout();
                })
                .Match(identity, (_) => false);
        }

        /// <summary>
        /// Only data-received and device-removed events are handled, and other event ids are
        /// ignored. A non-event reply goes to the callback registered under its message id, if any.
        /// The callback stays registered afterwards, so a repeated id reaches it again.
        /// </summary>
        internal void OnReply(Reply reply)
        {
            void HandleEvent(Reply b)
            {
                switch ((TFunctionID)b)
                {
                    case TFunctionID.FNC_OnDataReceivedHandler:
                        OnDataReceived(b);
                        return;
                    case TFunctionID.FNC_OnDeviceRemovedHandler:
                        DeviceRemoved();
                        return;
                }
            }

            void HandleCallback(uint messageId, Reply d)
            {
                _callbacks
                    .Find(messageId)
                    .Do(c => c(d));
            }

            var messageId = reply.messageId;
            if (reply.IsEvent)
            {
                HandleEvent(reply);
                return;
            }
            HandleCallback(messageId, reply);
        }

        internal void OnReply(Seq<Reply> reply)
            => reply.Do(OnReply);

        /// <summary>
        /// Bytes 4–7 of the payload hold an Int32 length, and the data starts at byte 8; with
        /// length 3 the handler gets bytes 8, 9 and 10. A payload shorter than 8 bytes makes
        /// ToInt32 throw, which Try turns into None, and no handler runs.
        /// </summary>
        private Option<Unit> OnDataReceived(Reply reply)
            => Try(() =>
            {
                var x = BitConverter.ToInt32(reply.payload
                    .Skip(4)
                    .Take(4)
                    .ToArray(), 0);
                var data = reply.payload
                    .Skip(8)
                    .Take(x)
                    .ToArray();
                DataReceived.Iter(x => x(data));

                return unit;
            }
            ).ToOption();

        /// <summary>
        /// The previous tail goes first so a split frame is rebuilt. The new tail replaces it
        /// before the replies are dispatched.
        /// </summary>
        internal Unit Receive(byte[] rawResponse)
        {
            var (replies, rest) = Reply.Of(
                Seq<byte[]>()
                    .Add(tail)
                    .Add(rawResponse));
            tail = rest;
            OnReply(replies);

            return unit;
        }

        /// <summary>
        /// Called only from Register while callbacksLock is held. Does nothing when the queue is
        /// empty.
        /// </summary>
        private void RemoveOldest()
        {
            _messageIds
                .HeadOrNone()
                .Do(m =>
                {
                    _messageIds = _messageIds.Dequeue();
                    _callbacks = _callbacks.Remove(m);
                });
        }

        /// <summary>
        /// Reusing a message id replaces its callback and queues the id a second time. Once the
        /// count exceeds 1000, entries are evicted oldest first until it is back to 1000.
        /// </summary>
        internal void Register(Callback conti, uint messageId)
        {
            bool tooMany() => maxNumberOfCallbacks < _callbacks.Count;

            lock (callbacksLock)
            {
                _callbacks = _callbacks.AddOrUpdate(messageId, conti);
                _messageIds = _messageIds.Enqueue(messageId);
                while (tooMany()) RemoveOldest();
            }
        }

        /// <summary>
        /// The callback is registered before sending, so a fast reply cannot arrive unmatched.
        /// Returns None if nothing arrives within the timeout. Send's result is not checked, so a
        /// failed send also shows up as None.
        /// </summary>
        internal Option<Reply> SendAndReceive(Request request, TimeSpan timeout)
        {
            var mre = new ManualResetEvent(false);
            var reply = Option<Reply>.None;
            Register(
                theReceivedReply =>
                {
                    reply = theReceivedReply;
                    mre.Set();
                },
                request.messageHead.ulMessageID);
            this.Send(request);

            mre.WaitOne(timeout);
            return reply;
        }
         
        /// <summary>
        /// Cancels the receive-loop token before touching the socket, and shuts down and
        /// disconnects only a connected socket. The two-second sleep means Dispose always blocks
        /// for at least that long.
        /// </summary>
        public void Dispose()
        {
            logger.Debug("Attempting to Disconnect and close the Socket");

            cts.Cancel();

            if (socket.Connected)
            {
                socket.Shutdown(SocketShutdown.Both);
                socket.Disconnect(false);
            }

            Thread.Sleep(2000);

            socket.Close();
            socket.Dispose();

            logger.Debug("Successfully Disconnected and disposed the Socket");
        }
    }
}
