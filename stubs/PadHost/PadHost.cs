// PadHost: a stand-in for the signature pad and its remote pad host, written for this project (no pad
// is attached to these machines). It is a TCP server on 127.0.0.1 that answers the remote functions of
// Sig.DeviceCom.Remote.TFunctionID for one simulated pad (handle 1) and simulates that pad at the HID
// level (SimulatedPad.cs: 65-byte feature reports, transfer RAM, files, SSP components, input reports).
// Start:  mono stubs/PadHost/bin/Debug/net48/PadHost.exe [--port 8888] [--product grey|colour]
//                 [--points FILE] [--serial TEXT] [--admin-key KEY]
//   grey = a gen-9 pad without SSP (product 0x0901), colour = a gen-13 SSP pad (0x0D01), vendor 0x22C9.
//   FILE: lines "x y pressure" in touch coordinates (grey 3200x1600 on a 320x160 display, colour
//   21780x12780 on 1024x600; while the pad is rotated by 90 or 270 degrees, signature rectangles and these
//   lines are in the turned frame, colour 12780x21780 on 600x1024), an empty line lifts the pen; streamed
//   as input reports 03 (two samples and the signature-bitmap bytes their strokes set; the bitmap has the
//   size of the signature rectangle at the last GetBitmapParameters, and the pad maps its current rectangle
//   onto it; the rectangle is grey the whole display, colour at first 866x276 at 40,290) once the driver
//   has switched the pad to a signature mode and enabled data receiving; a second after the last report
//   the OK button is pressed. Once a preliminary hash has given the pad its AES session key, the pad
//   encrypts the 16 sample bytes of each report with it (AES-ECB); the key goes out RSA-encrypted after
//   AES-ECB wrapping with that hash.
// Tests may call PadHost.Start(port, product, points) in their own process and Dispose() it.
// Frames: TPackageHead (34 bytes: UInt16 type 0 command / 1 event / 2 result, UInt16 version 10001,
// UInt32 message id = sequence << 8 | function id, UInt32 header+payload length, UInt32 frame length,
// UInt16 0, 4 x UInt32 0) and the payload. Numbers UInt32 little-endian, h = handle, e = endpoint 0.
// Request = the arguments below; result = UInt32 status (0 ok, else an error) and the values after "->".
//   27 Initialize, 26 Deinitialize () ->          3 EnumerateDevicesStart () -> count (1)
//   4 EnumerateDevicesNext () -> h                 8 GetVendorId (h) -> id       6 GetProductId (h, e) -> id
//   5 GetSerialNumber (h) -> ASCII text            49 GetRegistrationState () -> 0 (never registered)
//   18 GetFeature (h, e) -> 65-byte reply          17 SetFeature (h, e, 65-byte report) ->
//   44 WriteFileBuffer (h, mask, 65-byte blocks [0, 0x37, UInt24 address, length, 59 bytes]) ->
//   46 SendSspMessage (h, e, SSP message) ->       47 ReceiveSspMessage (h, e, timeout ms) -> SSP message
//   22 SetDataReceivingEnabled (h, e, 1/0) ->      23 GetDataPacketsAvailable (h, e) -> reports still to send
// Event 39 OnDataReceivedHandler: (h, length, 65-byte input report [0, 3, counter, 2 x (line, x, y, z),
// ..., IsValid = 1 at byte 62]); event 42 OnDeviceRemovedHandler (h) when PadHost stops (Dispose, Ctrl-C).
// The pad commands and reply layouts are those of TPadCommand
// (SigDeviceAPI/src/Sig/DeviceCom/PadCommand.cs); SSP messages: [component id, UInt16 length, payload].
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Sig.Stubs
{
    public sealed class PadHost : IDisposable
    {
        const int HeadSize = 34;
        const ushort Version = 10001;
        const uint Handle = 1;

        readonly TcpListener listener;
        readonly SimulatedPad pad;
        readonly List<Action> stops = new();
        int enumerated;

        PadHost(TcpListener listener, SimulatedPad pad)
        {
            this.listener = listener;
            this.pad = pad;
        }

        public static void Main(string[] args)
        {
            string Arg(string name, string fallback)
            {
                var i = Array.IndexOf(args, name);
                return 0 <= i && i + 1 < args.Length ? args[i + 1] : fallback;
            }

            var port = int.Parse(Arg("--port", "8888"));
            var adminKey = Arg("--admin-key", "");
            var host = Start(port, Arg("--product", "colour"), Arg("--points", "") is var p && p != "" ? p : null,
                Arg("--serial", "PH0000" + port), adminKey == "" ? null : adminKey);
            Console.CancelKeyPress += (_, _) => host.Dispose();
            Console.WriteLine($"PadHost listening on 127.0.0.1:{port}");
            Thread.Sleep(Timeout.Infinite);
        }

        public static PadHost Start(int port, string product = "colour", string? pointsFile = null,
            string serial = "PH0000001", string? adminKey = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var host = new PadHost(listener, new SimulatedPad(product == "colour", serial, pointsFile, adminKey));
            new Thread(host.Accept) { IsBackground = true }.Start();
            return host;
        }

        /// <summary>
        /// Stops listening; each joined driver is told the pad is removed (event 42) and let go.
        /// </summary>
        public void Dispose()
        {
            listener.Stop();
            lock (stops) stops.ForEach(stop => stop());
        }

        /// <summary>
        /// The simulated pad's private key (tests only): it decrypts the pad's encrypted AES key.
        /// </summary>
        public System.Security.Cryptography.RSAParameters PadKey => pad.PrivateKey;

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var buffered = new List<byte>();
            var chunk = new byte[4096];
            lock (stops) stops.Add(() => { try { Send(1, 42, BitConverter.GetBytes(Handle)); } catch (Exception) { } client.Close(); });
            void Send(ushort type, uint id, byte[] payload)
            {
                var frame = new byte[HeadSize + payload.Length];
                BitConverter.GetBytes(type).CopyTo(frame, 0);
                BitConverter.GetBytes(Version).CopyTo(frame, 2);
                BitConverter.GetBytes(id).CopyTo(frame, 4);
                BitConverter.GetBytes((uint)frame.Length).CopyTo(frame, 8);
                BitConverter.GetBytes((uint)frame.Length).CopyTo(frame, 12);
                payload.CopyTo(frame, HeadSize);
                lock (stream) stream.Write(frame, 0, frame.Length);
            }

            try
            {
                int n;
                while ((n = stream.Read(chunk, 0, chunk.Length)) > 0)
                {
                    buffered.AddRange(chunk.Take(n));
                    while (4 <= buffered.Count)
                    {
                        if (BitConverter.ToUInt16(buffered.ToArray(), 2) != Version)
                        {
                            buffered.RemoveAt(0);
                            continue;
                        }
                        if (buffered.Count < HeadSize) break;
                        var head = buffered.Take(HeadSize).ToArray();
                        var dataLength = BitConverter.ToUInt32(head, 8);
                        var frameLength = BitConverter.ToUInt32(head, 12);
                        if (dataLength < HeadSize || frameLength < dataLength)
                        {
                            buffered.RemoveAt(0);
                            continue;
                        }
                        if (buffered.Count < frameLength) break;
                        var payload = buffered.Skip(HeadSize).Take((int)dataLength - HeadSize).ToArray();
                        buffered.RemoveRange(0, (int)frameLength);
                        var id = BitConverter.ToUInt32(head, 4);
                        if (BitConverter.ToUInt16(head, 0) == 0)
                            Send(2, id, Answer((int)(id & 0xFF), payload,
                                report => Send(1, 39, Concat(Handle, (uint)report.Length, report))));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
            finally
            {
                pad.SetReceiving(null);
                client.Close();
            }
        }

        static byte[] Concat(params object[] parts) =>
            parts.SelectMany(x => x is byte[] b ? b : BitConverter.GetBytes((uint)x)).ToArray();

        static byte[] Ok(params object[] values) => Concat(new object[] { 0u }.Concat(values).ToArray());

        static readonly byte[] Failed = BitConverter.GetBytes(1u);

        byte[] Answer(int function, byte[] p, Action<byte[]> input)
        {
            uint Arg(int i) => BitConverter.ToUInt32(p, 4 * i);
            if (function is 5 or 6 or 8 or 17 or 18 or 22 or 23 or 44 or 46 or 47 && (p.Length < 4 || Arg(0) != Handle))
                return BitConverter.GetBytes(2u);

            switch (function)
            {
                case 26: case 27: return Ok();
                case 3: enumerated = 0; return Ok(1u);
                case 4: return enumerated++ == 0 ? Ok(Handle) : Failed;
                case 5: return Ok(System.Text.Encoding.ASCII.GetBytes(pad.Serial));
                case 6: return Ok((uint)pad.ProductId);
                case 8: return Ok((uint)SimulatedPad.VendorId);
                case 49: return Ok(0u);
                case 18: return Ok(pad.GetFeature());
                case 17: pad.SetFeature(p.Skip(8).ToArray()); return Ok();
                case 44: return pad.WriteBuffer(p.Skip(8).ToArray()) ? Ok() : Failed;
                case 46: return pad.SendSsp(p.Skip(8).ToArray()) ? Ok() : Failed;
                case 47: return pad.ReceiveSsp() is byte[] m ? Ok(m) : Failed;
                case 22: pad.SetReceiving(Arg(2) == 1 ? input : null); return Ok();
                case 23: return Ok((uint)pad.PendingReports);
                default: return BitConverter.GetBytes(5u);
            }
        }
    }
}
