/*
 * Connects to a remote pad host over one TCP socket and turns its byte stream into replies and
 * events. TCPCom keeps the socket, a receive buffer and a map of replies keyed by message id in
 * static fields, so every TCPWrapper shares one connection. ConnectSocket must run first: it
 * starts the Receive loop, which splits the buffer into packages. Results go into replies; events
 * go to the data callback, the capture log or the removal callbacks. TCPWrapper sends each request
 * through its hooks, waits for the reply with the same message id, and keeps the payload only if
 * its leading status is 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LanguageExt;
using LanguageExt.SomeHelp;
using static LanguageExt.Prelude;
using NLog;
using Sig.DeviceCom.Remote;

namespace Sig.DeviceCom
{
    class TCPCom
    {
        //Socket related ones
        internal static LanguageExt.Option<DataReceived> dataReceived;
        
        /// <summary>
        /// The one connection shared by the senders and the receive loop; ConnectSocket replaces
        /// it.
        /// </summary>
        internal static Socket senderSocket;
        /// <summary>
        /// Set by ConnectCallback once EndConnect succeeds; ConnectSocket waits on it.
        /// </summary>
        static ManualResetEvent connectDone = new ManualResetEvent(false);
        
        /// <summary>
        /// Cancels the current Receive loop; a successful connect replaces it.
        /// </summary>
        private static CancellationTokenSource receiveCts;


        private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns true without reconnecting when a socket is already connected. IPv4Addr may be
        /// any host name that Dns resolves. PortNo goes through int.Parse, so non-numeric text
        /// throws instead of returning false.
        /// </summary>
        internal static  bool ConnectSocket(string IPv4Addr, string PortNo) {
            if ((senderSocket != null)) {
                if (senderSocket.Connected) {
                    logger.Error("Socket Already Connected {str}", IPv4Addr);
                    
                    return true;
                }
            }

            var ipAddr = GetIPAddress(IPv4Addr);
            if (ipAddr is null) {
                logger.Error("Unable to GetHostAddresses {str}", IPv4Addr);
                return false;
            }

            var remoteEP = new IPEndPoint(ipAddr, int.Parse(PortNo));
            senderSocket = new Socket(ipAddr.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // On Close, unsent data is given up to 100 seconds to go out.
            senderSocket.LingerState = new LingerOption(true, 100);

            logger.Info("Attempting to connect to TCP Socket ...");
            // A late callback of an earlier, timed-out attempt may have set the event.
            connectDone.Reset();
            var ignoreRet = senderSocket.BeginConnect(remoteEP, ConnectCallback, senderSocket);
            // Waits at most 2 s; false means ConnectCallback did not signal in time.
            var recv = connectDone.WaitOne(2000);
            if (recv) {
                logger.Info("Connected Succussfully to Socket IPV4 Addr = {str} and Port NO = {str}", IPv4Addr, PortNo);
                connectDone.Reset();

                // Replies and partial packages from an earlier connection are dropped before the
                // new loop starts, so they cannot be matched to new requests.
                replies = replies.Clear();
                allReceivedData.Clear();
                // Stops any earlier receive loop before its token source is replaced.
                receiveCts?.Cancel();
                receiveCts = new CancellationTokenSource();
                Task.Factory.StartNew(() => Receive(receiveCts.Token), receiveCts.Token);
                return true;
            }

            logger.Error(@"TimeOut occured for Receive Event");
            // Closed, so a connect that completes late leaves no socket without a receive loop.
            senderSocket.Close();
            return false;
        }


        /// <summary>
        /// Returns false only when an exception is thrown; with no socket it still returns true.
        /// </summary>
        internal static bool DisconnectSocket() {
            bool IsSocketDisconnected;

            try {
                logger.Debug("Attempting to Disconnect and close the Socket");
                // Cancelled first, so the receive loop takes the end of the connection as ours.
                if (receiveCts != null) {
                    receiveCts.Cancel();
                }
                if (senderSocket != null) {
                    // Always waits 2 s when a socket exists, even one that is already unconnected.
                    Thread.Sleep(2000);
                    if (senderSocket.Connected) {
                        senderSocket.Shutdown(SocketShutdown.Both);
                        senderSocket.Disconnect(false);
                    }
                    senderSocket.Close();
                    senderSocket.Dispose();
                }

                logger.Debug("Successfully Disconnected and disposed the Socket");
                IsSocketDisconnected = true;
                
            }
            catch (Exception e) {
                logger.Error("Exception Caught : " + e);
                IsSocketDisconnected = false;
            }

            return IsSocketDisconnected;
        }

        /// <summary>
        /// Returns the header that Request.Of builds for functionID; the Send overload below fills
        /// in its lengths.
        /// </summary>
        internal static Remote.TPackageHead StartFunction(Remote.TFunctionID functionID) => Remote.Request.Of(functionID).messageHead;

        /// <summary>
        /// True only means the send was started on a connected socket; errors in the send itself
        /// are logged later by SendCallback.
        /// </summary>
        internal static bool Send(byte[] Senddata) {
            bool isSuccessfullySend;

            if ((senderSocket != null) && senderSocket.Connected) {
                var ignoreResult = senderSocket.BeginSend(Senddata, 0,
                    Senddata.Length, 0,
                    SendCallback, senderSocket);
                isSuccessfullySend = true;
            }
            else {
                isSuccessfullySend = false;
            }

            return isSuccessfullySend;
        }

        /// <summary>
        /// Prepends a header to Senddata and returns that header's message id for WaitForReply, or
        /// 0 when not connected.
        /// </summary>
        internal static uint Send(Remote.TFunctionID FNCID, byte[] Senddata, int Timeout) {

            var messageHead = StartFunction(FNCID);
            
            // Both lengths count the header itself plus the data: with 8 data bytes, each is the
            // header length plus 8. HandleResult takes uDataLen minus the header length as the
            // payload size.
            messageHead.uDataLen = (uint)(messageHead.ToArray().Length + Senddata.Length);
            messageHead.uPackLen = (uint)(messageHead.ToArray().Length + Senddata.Length);

            var SenddataList = new List<byte>();
            SenddataList.AddRange(messageHead.ToArray());
            SenddataList.AddRange(Senddata);

            if ((senderSocket != null) && senderSocket.Connected) {
                var ignoreResult = senderSocket.BeginSend(SenddataList.ToArray(), 0,
                    SenddataList.Count, 0,
                    SendCallback, senderSocket);
            }
            else {
                return 0;
            }
            return messageHead.ulMessageID;
        }

        /// <summary>
        /// If the connection fails, EndConnect throws, the event stays unset and ConnectSocket
        /// times out.
        /// </summary>
        private static void ConnectCallback(IAsyncResult ar) {
            try {
                var client = (Socket) ar.AsyncState;
                client.EndConnect(ar);
                connectDone.Set();

                logger.Info("Socket connected to {0}", client.RemoteEndPoint);
            }
            catch (Exception e) {
                logger.Info(e);
            }
        }

        /// <summary>
        /// Only logs, either the count of bytes sent or the exception.
        /// </summary>
        private static void SendCallback(IAsyncResult ar) {
            try {
                var client = (Socket) ar.AsyncState;
                var bytesSent = client.EndSend(ar);
                logger.Info(@"Sent {0} bytes to server.", bytesSent);
            }
            catch (Exception e) {
                logger.Info(e);
            }
        }


        /// <summary>
        /// Runs on a background task until Token is cancelled. Apart from ConnectSocket clearing
        /// it, this loop is the only user of allReceivedData.
        /// </summary>
        private static void Receive(CancellationToken Token) {
            while (!Token.IsCancellationRequested) {
                try {
                    var receivedata = new byte[2048];
                    // A socket that is missing or closed ends the loop and also cancels its token
                    // source.
                    if ((senderSocket == null) || !senderSocket.Connected) {
                        if (receiveCts != null) {
                            receiveCts.Cancel();
                        }
                        break;
                    }

                    // Blocks until bytes arrive. An exception here is logged below and the loop
                    // tries again; the next pass ends it once the socket reports itself
                    // unconnected.
                    var receiveBytes = senderSocket.Receive(receivedata);
                    // No bytes: the connection has ended. If the host ended it, ours is closed too, so
                    // sends fail at once instead of waiting for replies that cannot come.
                    if (receiveBytes == 0) {
                        if (!Token.IsCancellationRequested) senderSocket.Close();
                        break;
                    }
                    for (var i = 0; i < receiveBytes; i++) {
                        allReceivedData.Add(receivedata[i]);
                    }

                    // The header size is taken from an empty TPackageHead, so it follows that
                    // type's layout.
                    var headerSize = new Remote.TPackageHead().ToArray().Length;
                    // Each pass either handles one package at the buffer front or drops one byte.
                    // It stops when the buffer is empty or holds only part of a package.
                    while (allReceivedData.Count() > 0)  { 
                        if (allReceivedData.Count < 4) break;
                        // A package must carry 10001 as a 16-bit value at bytes 2 and 3. Otherwise
                        // the front byte is dropped and the search moves on one byte, which
                        // resynchronises after lost or stray data.
                        if( BitConverter.ToInt16(allReceivedData.ToArray(), 2) != 10001) {
                            logger.Error("Loss of Received Data : If this happens only intailly few times then it is Acceptable"); 
                            allReceivedData.RemoveAt(0);
                        }
                        else {
                            var header = Remote.TPackageHead.Of(allReceivedData);
                            // A header that cannot be read gives false here and false again below,
                            // so the loop waits for more bytes instead of dropping any.
                            if (header.Map(x => !HasConsistentLengths(x, headerSize)).IfNone(false)) {
                                logger.Error("Received package header with inconsistent lengths");
                                allReceivedData.RemoveAt(0);
                                continue;
                            }
                            // The whole package, uPackLen bytes, must be buffered before it is
                            // handled.
                            if (!header.Map(x => allReceivedData.Count >= x.uPackLen).IfNone(false)) break;

                            // Packages of any other type are removed unhandled. The handlers get a
                            // copy made by GetRange, so removing the package from the buffer
                            // afterwards does not affect them.
                            header.Do(h => {
                                if (h.utype == (int) Remote.PacketType.TYP_RESULT_CALL_BACK) {
                                    HandleResult(allReceivedData.GetRange(0, (int) h.uPackLen));
                                }
                                else if (h.utype == (int) Remote.PacketType.TYP_EVENT_CALL_BACK) {
                                    HandleEvent(allReceivedData.GetRange(0, (int) h.uPackLen));
                                }

                                allReceivedData.RemoveRange(0, (int) h.uPackLen);
                            });


                        }
                    }
                }
                catch (Exception Ex) {
                    logger.Info(Ex);
                }
               
            }
        }

        /// <summary>
        /// Rejects uDataLen above uPackLen, or either length below the header size. This keeps the
        /// payload range that HandleResult and HandleEvent take (header end up to uDataLen) inside
        /// the package, and lets RemoveRange always take at least a header.
        /// </summary>
        private static bool HasConsistentLengths(Remote.TPackageHead h, int headerSize) {
            return h.uPackLen >= headerSize && h.uDataLen >= headerSize && h.uDataLen <= h.uPackLen;
        }

        /// <summary>
        /// Stores one result package as a Reply under its message id, where WaitForReply finds it.
        /// </summary>
        static void HandleResult(List<byte> FullDataPacket) {

            var res = new ReceviedData();
            var Headersize = res.Header.ToArray().Length;
            if (FullDataPacket.Count() < Headersize) {
                logger.Error("Received Multiple packets but size less than header");
                return;
            }

            try {
                // A header that fails to parse becomes null; the exception from the next line is
                // then caught and logged, and the package is dropped.
                res.Header = Remote.TPackageHead.Of(FullDataPacket).IfNoneUnsafe(()=>null);
                
                res.PayLoad.AddRange(FullDataPacket.GetRange(Headersize,
                    (int) (res.Header.uDataLen - Headersize))); // Add PayLoad
                var messageID = res.Header.ulMessageID;

                lock (lockObject) {
                    // replies is an immutable map: writers swap in a new map under lockObject, and
                    // readers use the map they see without locking. The ReceviedData is turned
                    // into a Reply by its implicit operator.
                    replies = replies.Add(messageID, res);
                }
            }
            catch (Exception e) {
                logger.Error(e);
            }
        }

        
        /// <summary>
        /// Passes one event package to its receiver, chosen by the function id in the low byte of
        /// the message id.
        /// </summary>
        static void HandleEvent(List<byte> buffer) {
            if (buffer is null) return;

            var res = new ReceviedData();
            var Headersize = res.Header.ToArray().Length;
            if (buffer.Count() < Headersize) {
                logger.Error("Received Multiple packets but size less than header");
                return;
            }

            try {
                res.Header = Remote.TPackageHead.Of(buffer).IfNoneUnsafe(()=>null);
                res.PayLoad.AddRange(buffer.GetRange(Headersize,
                    (int) (res.Header.uDataLen - Headersize))); // Add PayLoad

                // Example: message id 0x0123 gives function id 0x23; ids not listed in the cases
                // below are ignored.
                var EventFuncID = (Remote.TFunctionID) (int) (res.Header.ulMessageID & 0x00FF); 

                switch (EventFuncID) {
                    case Remote.TFunctionID.FNC_OnDataReceivedHandler: {
                        var evtdata = res.PayLoad.ToArray();
                        // Does nothing while no receiver is set.
                        dataReceived.Do(x => x(evtdata));
                        break;

                    }
                    case Remote.TFunctionID.FNC_OnCaptureResult:
                    case Remote.TFunctionID.FNC_OnCaptureErrorStr: 
                    case Remote.TFunctionID.FNC_OnCaptureResultWithScore: {
                        CaptureService.HandleCaptureEvents(res);
                        break;
                    }
                    case Remote.TFunctionID.FNC_OnDeviceRemovedHandler: {
                        // Not tied to a handle: every registered removal callback runs.
                        TCPWrapper.InvokeDeviceRemoved();
                        break;
                    }
                  

                }
            }
            catch (Exception e) {
                logger.Error(e);
            }
        }


        /// <summary>
        /// Same as the TimeSpan overload, but gives null instead of None when no reply comes.
        /// </summary>
        internal static List<byte> WaitForReplyPayload(uint messageId, int timeout_ms)
        {
            var buffer = WaitForReplyPayload(messageId, TimeSpan.FromMilliseconds(timeout_ms));
            return buffer.IfNoneUnsafe(() => null);
        }

        internal static LanguageExt.Option<List<byte>> WaitForReplyPayload(uint messageId, TimeSpan timeout) {
            var reply = WaitForReply(messageId, timeout);

            return reply.Map(x=>x.payload.ToList());
        }

        //All Modules
        internal static LanguageExt.Option<Reply> WaitForReply(uint messageId, TimeSpan timeout) {
            // One stopwatch bounds both waits below, so the whole call takes at most timeout. It
            // polls every 2 ms for any reply, then every 5 ms for this message id; replies for
            // other ids stay in the map for their own waiters.
            var stopwatch = Stopwatch.StartNew();
            var ret = Option<Reply>.None;

            try {
                while (replies.IsEmpty && stopwatch.Elapsed < timeout) {
                    Thread.Sleep(2);
                }

                // No reply for any id arrived within timeout, so it gives up at once.
                if (replies.IsEmpty) {
                    logger.Error("replies is empty");
                    return Option<Reply>.None;
                }

                while (stopwatch.Elapsed < timeout && ret.IsNone) {
                    ret = replies.Find(messageId);
                    if (ret.IsNone) Thread.Sleep(5);
                }

                lock (lockObject) {
                    // The entry is removed even when it was never found; a reply that arrives
                    // later stays in the map until ConnectSocket clears it.
                    replies = replies.Remove(messageId);
                }
            }
            catch (Exception e) {
                logger.Error("Exception Caught = {e}", e.Message);
            }

            return ret;
        }

        internal static LanguageExt.Option<Reply> SendAndReceive(Remote.Request request, TimeSpan timeout) {
            // The reply is matched by the request's messageId; a failed send skips the wait.
            return Send((byte[])request) ? WaitForReply(request.messageId, timeout) : Option<Reply>.None;
        }


        /// <summary>
        /// Replies waiting to be taken, keyed by message id.
        /// </summary>
        internal static LanguageExt.Map<uint, Reply> replies = LanguageExt.Prelude.Map<uint, Reply>();
        internal static readonly object lockObject = new object();
        /// <summary>
        /// Bytes received but not yet split into packages.
        /// </summary>
        internal static List<byte> allReceivedData = new List<byte>();
        
        
        /// <summary>
        /// Returns the first address that DNS gives, or null when resolution throws. If that first
        /// address is IPv6 link-local, it is turned into an IPv4 address with MapToIPv4.
        /// </summary>
        internal static IPAddress GetIPAddress(string hostname) {
            try {
                var hostAddresses = Dns.GetHostAddresses(hostname);
                if (hostAddresses.Count() < 0) return null;
                var IPAddr = hostAddresses[0];
                if (hostAddresses[0].IsIPv6LinkLocal) {
                    IPAddr = hostAddresses[0].MapToIPv4();
                }

                return IPAddr;
            }
            catch (Exception E) {
                logger.Error(@"Caught exception : " + E.Message);
                return null;
            }
        }

    }

    /// <summary>
    /// One received package: its header and the payload that follows it.
    /// </summary>
    class ReceviedData
    {
        internal Remote.TPackageHead Header = new Remote.TPackageHead();
        internal  List<byte> PayLoad = new List<byte>();
        /// <summary>
        /// Used when a result is stored into TCPCom.replies.
        /// </summary>
        public static implicit operator Remote.Reply(ReceviedData x) {
            return Remote.Reply.Of(x.Header, x.PayLoad.ToSeq());
        }
    }

    /// <summary>
    /// Client of the remote pad host; CitrixCom swaps its four transport hooks. Payloads (numbers
    /// are UInt32 little-endian; h = pad handle, e = endpoint id 0): a request carries the arguments
    /// of the native export of the same name in order, a byte array last; a result starts with a
    /// UInt32 status (0 = success, else the host's error code), then the out values:
    ///   Initialize, Deinitialize: () -> ()        EnumerateDevicesStart: () -> count
    ///   EnumerateDevicesNext: () -> h              GetVendorId: (h) -> id    GetProductId: (h, e) -> id
    ///   GetSerialNumber: (h) -> ASCII text         GetRegistrationState: () -> 1 registered, 0 not
    ///   GetFeature: (h, e) -> 65-byte report       SetFeature: (h, e, 65-byte report) -> ()
    ///   WriteFileBuffer: (h, endpoint mask 1, 65-byte blocks) -> ()
    ///   SendSspMessage: (h, e, TSspMessage bytes) -> ()    ReceiveSspMessage: (h, e, timeout ms) -> TSspMessage bytes
    ///   SetDataReceivingEnabled: (h, e, 1 on / 0 off) -> ()  GetDataPacketsAvailable: (h, e) -> input reports not yet sent
    /// Events: OnDataReceivedHandler (h, length, input report as HidSharp reads it); OnDeviceRemovedHandler (h).
    /// </summary>
    class TCPWrapper
    {
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Every request waits at most 5 s for its reply; ReceiveSspMessage also sends this value
        /// to the host in milliseconds.
        /// </summary>
        static readonly TimeSpan timeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Removal callbacks per pad handle, static so the receive loop can reach them; a second
        /// registration for the same handle replaces the first.
        /// </summary>
        static Map<uint, Action> removedCallbacks;

        /// <summary>
        /// Connection target that Initialize uses.
        /// </summary>
        internal string IPAddr = "127.0.0.1";
        internal string PortNo = "8888";
        internal Func<bool> disconnect = TCPCom.DisconnectSocket;
        internal Remote.Send send = x => TCPCom.Send(x);
        internal Func<Request, TimeSpan, LanguageExt.Option<Reply>> sendAndReceive = TCPCom.SendAndReceive;
        internal Action<LanguageExt.Option<DataReceived>> setDataReceived = x => TCPCom.dataReceived = x;
        /// <summary>
        /// The DataReceived that StartReceiver installed last; it lets an older receiver's
        /// cancellation leave a newer one in place.
        /// </summary>
        DataReceived? receiving;

        internal static LanguageExt.Option<DataReceived> dataReceived => TCPCom.dataReceived;

        /// <summary>
        /// Keeps only replies whose first four bytes read status 0, and strips that status.
        /// Example: payload 00 00 00 00 05 00 00 00 gives 05 00 00 00; a timeout, a payload under 4
        /// bytes or status 3 gives None.
        /// </summary>
        LanguageExt.Option<byte[]> Call(Request request) =>
            sendAndReceive(request, timeout)
                .Map(r => r.payload.ToArray())
                .Filter(p => 4 <= p.Length && BitConverter.ToUInt32(p, 0) == 0)
                .Map(p => p.Skip(4).ToArray());

        /// <summary>
        /// The arguments become the request's numbers, in the given order.
        /// </summary>
        LanguageExt.Option<byte[]> Call(Remote.TFunctionID function, params uint[] arguments) =>
            Call(Request.Of(function).With(arguments));

        /// <summary>
        /// Reads the first four bytes as an unsigned number; fewer than four bytes give None.
        /// </summary>
        static LanguageExt.Option<uint> UInt32(byte[] result) =>
            4 <= result.Length ? Some(BitConverter.ToUInt32(result, 0)) : None;

        /// <summary>
        /// Connects before sending the Initialize request; if ConnectSocket returns false, the
        /// request is skipped.
        /// </summary>
        internal bool Initialize() =>
            TCPCom.ConnectSocket(IPAddr, PortNo) && Call(Remote.TFunctionID.FNC_Initialize).IsSome;

        internal bool DeinitializeTCP()
        {
            // The result is ignored: the disconnect hook runs either way, and its result is
            // returned.
            Call(Remote.TFunctionID.FNC_Deinitialize);
            return disconnect();
        }

        /// <summary>
        /// False on failure and for any value other than 1.
        /// </summary>
        internal bool GetRegistrationState() =>
            Call(Remote.TFunctionID.FNC_GetRegistrationState).Bind(UInt32).Map(x => x == 1).IfNone(false);

        internal Seq<RemotePad> GetRemoteUsbDevices()
        {
            // EnumerateDevicesStart must come first; its count (0 on failure) sets how many
            // EnumerateDevicesNext requests follow.
            var count = Call(Remote.TFunctionID.FNC_EnumerateDevicesStart).Bind(UInt32).IfNone(0);
            var pads = Seq<RemotePad>();
            for (var i = 0; i < count; i++)
                Call(Remote.TFunctionID.FNC_EnumerateDevicesNext).Bind(UInt32).Iter(h => pads = pads.Add(RemotePad.Of(h, this)));
            return pads;
        }

        internal LanguageExt.Option<int> GetVendorID(uint handle) =>
            Call(Remote.TFunctionID.FNC_GetVendorId, handle).Bind(UInt32).Map(x => (int)x);

        /// <summary>
        /// Endpoint 0 goes as the second argument.
        /// </summary>
        internal LanguageExt.Option<int> GetProductID(uint handle) =>
            Call(Remote.TFunctionID.FNC_GetProductId, handle, 0).Bind(UInt32).Map(x => (int)x);

        /// <summary>
        /// Every byte after the status becomes part of the text.
        /// </summary>
        internal LanguageExt.Option<string> GetSerialNumber(uint handle) =>
            Call(Remote.TFunctionID.FNC_GetSerialNumber, handle).Map(x => System.Text.Encoding.ASCII.GetString(x));

        internal LanguageExt.Option<byte[]> GetFeature(RemotePad pad, uint endpoint) =>
            Call(Remote.TFunctionID.FNC_GetFeature, pad.handle, endpoint);

        internal bool SetFeature(RemotePad pad, byte[] report) =>
            Call(Request.Of(Remote.TFunctionID.FNC_SetFeature).With(pad.handle, 0).With(report)).IsSome;

        internal bool WriteFileBuffer(RemotePad pad, byte[] buffer) =>
            Call(Request.Of(Remote.TFunctionID.FNC_WriteFileBuffer).With(pad.handle, 1).With(buffer)).IsSome;

        internal bool SendSspMessage(RemotePad pad, byte[] message) =>
            Call(Request.Of(Remote.TFunctionID.FNC_SendSspMessage).With(pad.handle, 0).With(message)).IsSome;

        /// <summary>
        /// An empty message counts as none.
        /// </summary>
        internal LanguageExt.Option<byte[]> ReceiveSspMessage(RemotePad pad) =>
            Call(Remote.TFunctionID.FNC_ReceiveSspMessage, pad.handle, 0, (uint)timeout.TotalMilliseconds).Filter(x => 0 < x.Length);

        /// <summary>
        /// Two round trips; the receive is requested only after the send got a status 0 reply.
        /// </summary>
        internal LanguageExt.Option<byte[]> SendAndReceiveSspMessage(RemotePad pad, byte[] message) =>
            SendSspMessage(pad, message) ? ReceiveSspMessage(pad) : None;

        internal LanguageExt.Option<uint> GetDataPacketsAvailablecount(uint handle, int endpoint) =>
            Call(Remote.TFunctionID.FNC_GetDataPacketsAvailable, handle, (uint)endpoint).Bind(UInt32);

        internal Unit SetOnDeviceRemoved(RemotePad pad, Action callback)
        {
            removedCallbacks = removedCallbacks.AddOrUpdate(pad.handle, callback);
            return unit;
        }

        /// <summary>
        /// Runs every registered callback.
        /// </summary>
        internal static void InvokeDeviceRemoved() => removedCallbacks.Values.Iter(x => x());

        /// <summary>
        /// Switches the pad's input reports on and hands them to the receiver until the token is
        /// cancelled.
        /// </summary>
        internal StartReceiver StartReceiver() => (device, received, token) =>
        {
            // Devices of any other kind are refused.
            if (device is not RemotePad pad) return false;

            DataReceived mine = payload =>
            {
                // The event payload is handle (4 bytes), length (4 bytes), then the report.
                // Reports for other handles are ignored, and the length caps the bytes taken.
                // Example: handle 7, length 3, then a b c d hands on a b c.
                if (8 <= payload.Length && BitConverter.ToUInt32(payload, 0) == pad.handle)
                    received(payload.Skip(8).Take((int)BitConverter.ToUInt32(payload, 4)).ToArray());
            };
            // Installed before enabling, so reports sent right after the enable request already
            // find a receiver.
            receiving = mine;
            setDataReceived(Some(mine));
            // If the token is already cancelled, Register runs this at once. Disabling uses send,
            // so it does not wait for the host's reply.
            token.Register(() =>
            {
                send(Request.Of(Remote.TFunctionID.FNC_SetDataReceivingEnabled).With(pad.handle, 0, 0));
                if (receiving == mine) setDataReceived(None);
            });
            // True only if the host confirms enabling with status 0; the receiver stays installed
            // even when this fails.
            return Call(Remote.TFunctionID.FNC_SetDataReceivingEnabled, pad.handle, 0, 1).IsSome;
        };
    }

    /// <summary>
    /// Capture events of the remote host. This driver starts no capture there, so they are logged.
    /// </summary>
    static class CaptureService
    {
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logs the function id from the low byte of the message id and the payload as UTF-8 text.
        /// </summary>
        internal static void HandleCaptureEvents(ReceviedData x) =>
            logger.Info("Capture event {id}: {text}", (Remote.TFunctionID)(x.Header.ulMessageID & 0xFF),
                System.Text.Encoding.UTF8.GetString(x.PayLoad.ToArray()));
    }
}
