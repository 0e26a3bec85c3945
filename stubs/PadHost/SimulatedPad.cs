/*
 * Simulates one pad: SetFeature dispatches a 65-byte report on its command byte into a fresh reply
 * that echoes the command and carries the result code, which GetFeature returns; WriteBuffer fills
 * transfer RAM, which other commands keep as files or resources; colour pads also answer SSP
 * messages, queued for ReceiveSsp. While a signature mode and receiving are both on, the loaded
 * pen samples stream once per mode entry on a background thread as input reports with ink bitmap
 * changes, and the button event is set a second after the last. Each instance makes its own
 * 2048-bit RSA key and self-signed certificate.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace Sig.Stubs
{
    /// <summary>
    /// The simulated pad behind PadHost: its state and its answers to feature reports, buffer writes
    /// and SSP messages. Every call runs under the pad's lock.
    /// </summary>
    sealed class SimulatedPad
    {
        internal const int VendorId = 0x22C9;
        const int Size = 65;
        const byte Ok = 0, InProgress = 7, AdminKeyNotSet = 15, WrongAdminKey = 17, PadIsLocked = 18,
            PreHashNotSet = 19, NotInSignatureMode = 23, InvalidAddress = 28, FileAlreadyOpen = 29,
            FopenFailed = 30, FileNotOpen = 31, DeleteFailed = 33, NoDirectoryEntry = 35, OutOfMemory = 37,
            NotInConfigurationMode = 39, ActionNotAllowed = 40, InvalidValue = 41, NotImplemented = 42;
        static readonly byte[] SignatureModes = { 0, 4, 6 };

        readonly bool colour;
        readonly (int w, int h, int touchW, int touchH) display;
        /// <summary>
        /// The signature bitmap the pad sends with its pen reports: the size of the signature rectangle at
        /// the last GetBitmapParameters, onto which the pad maps its current rectangle; 1 bit per pixel, each
        /// byte one column of 8 rows (byte (y / 8) * width + x, bit y % 8); addresses fit a UInt16.
        /// </summary>
        (int w, int h) bitmap;
        byte[] ink = new byte[0];
        readonly SortedSet<int> newInk = new();
        (int x, int y, ushort line)? lastPixel;
        readonly int ramSize;
        readonly List<(ushort line, ushort x, ushort y, ushort z)> samples = new();
        readonly string? adminKey;
        readonly AsymmetricCipherKeyPair keys;
        readonly byte[] certificate;
        readonly SecureRandom random = new();

        internal string Serial { get; }
        internal int ProductId => colour ? 0x0D01 : 0x0901;
        internal System.Security.Cryptography.RSAParameters PrivateKey => DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)keys.Private);

        byte[] reply = new byte[Size];
        byte mode = 1, modeParameter, rotated, brightness = 80, buttonEvent, confirmButton, rsaSignStatus = 1;
        bool locked, preHashSet, finalHashSet, penDrawing = true;
        byte[] transferRam = new byte[0];
        byte[]? encryptedAesKey, signedHash, sessionKey;
        readonly Dictionary<string, byte[]> files = new(), ramResources = new();
        readonly Dictionary<string, string> variables = new(), persisted = new();
        readonly Dictionary<int, bool> d4Buttons = new();
        readonly Dictionary<(byte, int), byte[]> palette = new();
        string? openFile;
        byte openMode;
        int directoryCursor;
        ushort tile;
        readonly byte[] signRectangle = new byte[18];
        readonly Queue<byte[]> sspReplies = new();
        Action<byte[]>? input;
        Queue<byte[]> reports = new();
        readonly Queue<(ushort x, ushort y, byte z)> touches = new();
        bool streamed;
        byte packetCounter;

        internal SimulatedPad(bool colour, string serial, string? pointsFile, string? adminKey)
        {
            this.colour = colour;
            Serial = serial;
            this.adminKey = adminKey;
            locked = adminKey != null;
            display = colour ? (1024, 600, 21780, 12780) : (320, 160, 3200, 1600);
            if (colour) Put(signRectangle, 0, (ushort)40, (ushort)290, (ushort)866, (ushort)276);
            bitmap = (SignArea.w, SignArea.h);
            ramSize = colour ? 8 << 20 : 1 << 20;
            if (pointsFile != null) ReadPoints(pointsFile);

            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, 2048));
            keys = generator.GenerateKeyPair();
            var name = new X509Name($"CN=PadHost {serial} (stand-in)");
            var certificates = new X509V3CertificateGenerator();
            certificates.SetSerialNumber(BigInteger.One);
            certificates.SetIssuerDN(name);
            certificates.SetSubjectDN(name);
            certificates.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificates.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certificates.SetPublicKey(keys.Public);
            certificate = certificates.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random)).GetEncoded();
        }

        void ReadPoints(string path)
        {
            ushort line = 1, x = 0, y = 0;
            foreach (var text in File.ReadAllLines(path).Append(""))
            {
                var v = text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (v.Length == 0)
                {
                    if (0 < samples.Count && samples[samples.Count - 1].z != 0) samples.Add((line++, x, y, 0));
                    continue;
                }
                (x, y) = (ushort.Parse(v[0]), ushort.Parse(v[1]));
                samples.Add((line, x, y, ushort.Parse(v[2])));
            }
        }

        static ushort U16(byte[] b, int i) => BitConverter.ToUInt16(b, i);
        static uint U32(byte[] b, int i) => BitConverter.ToUInt32(b, i);
        static void Put(byte[] b, int i, params object[] values)
        {
            foreach (var v in values)
            {
                var bytes = v switch { byte x => new[] { x }, ushort x => BitConverter.GetBytes(x), int x => BitConverter.GetBytes(x), uint x => BitConverter.GetBytes(x), _ => (byte[])v };
                bytes.CopyTo(b, i);
                i += bytes.Length;
            }
        }
        static string Name(byte[] b, int i, int n) => Encoding.ASCII.GetString(b, i, n).Split('\0')[0];

        internal byte[] GetFeature()
        {
            lock (this) return (byte[])reply.Clone();
        }

        internal void SetFeature(byte[] report)
        {
            lock (this)
            {
                var r = new byte[Size];
                Array.Copy(report, r, Math.Min(Size, report.Length));
                reply = new byte[Size];
                reply[1] = r[1];
                reply[2] = Command(r, reply);
            }
        }

        bool InSignatureMode => SignatureModes.Contains(mode);

        /// <summary>
        /// The signature rectangle in display pixels; a zero width or height is the whole display. The
        /// colour pad starts with its standard landscape rectangle.
        /// </summary>
        (int x, int y, int w, int h) SignArea => U16(signRectangle, 4) == 0 || U16(signRectangle, 6) == 0
            ? (0, 0, Frame.w, Frame.h)
            : (U16(signRectangle, 0), U16(signRectangle, 2), U16(signRectangle, 4), U16(signRectangle, 6));

        /// <summary>
        /// The display and touch area of signature rectangles and pen data: turned while the pad is rotated
        /// by 90 or 270 degrees (rotation 2 or 3).
        /// </summary>
        (int w, int h, int touchW, int touchH) Frame => 2 <= rotated ? (display.h, display.w, display.touchH, display.touchW) : display;

        void EnterMode(byte newMode, byte parameter)
        {
            mode = newMode;
            modeParameter = parameter;
            buttonEvent = 0;
            streamed = false;
            if (newMode == 14) foreach (var s in samples) touches.Enqueue((s.x, s.y, (byte)(s.z == 0 ? 0 : 1)));
            StreamIfDue();
        }

        /// <summary>
        /// Fills the reply from byte 3 on and gives its result byte.
        /// </summary>
        byte Command(byte[] r, byte[] a)
        {
            switch (r[1])
            {
                case 0x01:
                    if (locked && r[2] != 7) return PadIsLocked;
                    if (15 < r[2] || r[2] == 15 && !colour) return InvalidValue;
                    if (r[2] == 15) tile = U16(r, 7);
                    EnterMode(r[2], r[3]);
                    return Ok;
                case 0x02: penDrawing = r[2] == 1; return Ok;
                case 0x03: Put(a, 3, (ushort)0, 6u, 2u, 0u, 1u, Encoding.ASCII.GetBytes("PHST")); return Ok;
                case 0x04: SoftRestart(); return Ok;
                case 0x0A: if (3 < r[2]) return InvalidValue; rotated = r[2]; return Ok;
                case 0x0B:
                    bitmap = (SignArea.w, SignArea.h);
                    Put(a, 3, (ushort)bitmap.w, (ushort)bitmap.h, (ushort)display.w, (ushort)display.h, (ushort)display.touchW, (ushort)display.touchH);
                    return Ok;
                case 0x0C:
                    var now = DateTime.Now;
                    byte Bcd(int v) => (byte)(v / 10 << 4 | v % 10);
                    Put(a, 7, Bcd(now.Second), Bcd(now.Minute), Bcd(now.Hour), Bcd((int)now.DayOfWeek), Bcd(now.Day), Bcd(now.Month), Bcd(now.Year - 2000));
                    return Ok;
                case 0x14: return SetPreliminaryHash(r);
                case 0x15: return SetFinalHash(r);
                case 0x27: ModeState(r[2], a); return Ok;
                case 0x28:
                    if (adminKey == null) return AdminKeyNotSet;
                    if (Encoding.ASCII.GetString(r, 7, Math.Min(U16(r, 5), (ushort)32)) != adminKey) return WrongAdminKey;
                    locked = false;
                    return Ok;
                case 0x29: a[3] = finalHashSet ? confirmButton : buttonEvent; return Ok;
                case 0x30:
                    if (ramSize < U32(r, 3)) return OutOfMemory;
                    transferRam = new byte[U32(r, 3)];
                    return Ok;
                case 0x31:
                    if (mode != 7) return NotInConfigurationMode;
                    Put(a, 3, ramSize - transferRam.Length);
                    return Ok;
                case 0x32: return CopyData(r[2], a);
                case 0x33:
                    var offset = (int)U32(r, 2);
                    if (transferRam.Length <= offset) return InvalidAddress;
                    var n = Math.Min(58, transferRam.Length - offset);
                    Put(a, 3, (ushort)offset, (ushort)n, transferRam.Skip(offset).Take(n).ToArray());
                    return Ok;
                case 0x38: return colour ? NotImplemented : Ok;
                case >= 0x40 and <= 0x47: return mode == 7 ? FileCommand(r, a) : NotInConfigurationMode;
                case 0x64:
                    var (start, length) = ((int)U32(r, 2), (int)U32(r, 6));
                    if (transferRam.Length < start + length) return InvalidAddress;
                    (r[30] == 1 ? ramResources : files)[Name(r, 10, 20)] = transferRam.Skip(start).Take(length).ToArray();
                    return Ok;
                case 0x65:
                    if (Frame.w < U16(r, 2) + U16(r, 6) || Frame.h < U16(r, 4) + U16(r, 8)) return InvalidValue;
                    Array.Copy(r, 2, signRectangle, 0, signRectangle.Length);
                    return Ok;
                case 0x66: return Ok;
                case 0x70:
                    if (!colour) return NotImplemented;
                    if (r[2] == 'u') palette[(r[3], -1)] = r.Skip(4).Take(12).ToArray();
                    else if (r[2] == 's') palette[(r[3], U16(r, 4))] = r.Skip(6).Take(7).ToArray();
                    else if (r[2] == 'd') palette.Remove((r[5], U16(r, 3)));
                    else return InvalidValue;
                    return Ok;
                case 0x78: case 0x7A: brightness = r[2]; return Ok;
                case 0x79:
                    if (r[2] < 200 || 209 < r[2]) return InvalidValue;
                    d4Buttons[r[2]] = r[3] == 1;
                    return Ok;
                case 0x7B: variables.Remove(Name(r, 2, 60)); persisted.Remove(Name(r, 2, 60)); return Ok;
                case 0x7D: Put(a, 3, U16(r, 2), Feature(U16(r, 2))); return Ok;
                case 0xDC: return SimpleDialog(r);
                case 0xDE:
                    if (mode != 15) return ActionNotAllowed;
                    tile = U16(r, 3);
                    return Ok;
                default: return NotImplemented;
            }
        }

        ushort Feature(ushort id) => id switch
        {
            1 or 2 or 5 or 6 or 7 or 13 or 15 or 16 => (ushort)(colour ? 1 : 0),
            8 or 11 or 14 => 1,
            _ => 0
        };

        void ModeState(byte parameter, byte[] a)
        {
            if (parameter == 14 && mode == 14)
            {
                var events = Enumerable.Range(0, Math.Min(10, touches.Count)).Select(_ => touches.Dequeue()).ToList();
                Put(a, 3, (byte)0, (byte)14, (ushort)0, (byte)events.Count);
                for (var i = 0; i < events.Count; i++) Put(a, 8 + 5 * i, events[i].x, events[i].y, events[i].z);
            }
            else if (parameter == 15 && mode == 15)
                Put(a, 3, (byte)0, (byte)15, (ushort)0, tile, buttonEvent, (byte)0);
            else
                Put(a, 3, (byte)0, mode, (byte)(locked ? 1 : 0), (byte)(adminKey != null ? 1 : 0), (byte)(preHashSet ? 1 : 0),
                    (byte)(finalHashSet ? 1 : 0), (byte)(preHashSet ? 1 : 0), rotated, rsaSignStatus, (int)buttonEvent,
                    (byte)100, (byte)0, brightness, (byte)0, (byte)0, (byte)0, (ushort)0, (byte)0, (byte)0, (byte)0);
        }

        byte SetPreliminaryHash(byte[] r)
        {
            if (U16(r, 5) != 32) return InvalidValue;
            var aesKey = sessionKey = new byte[32];
            random.NextBytes(aesKey);
            var aes = CipherUtilities.GetCipher("AES/ECB/NoPadding");
            aes.Init(true, new KeyParameter(r, 7, 32));
            var rsa = new Pkcs1Encoding(new RsaEngine());
            rsa.Init(true, keys.Public);
            var wrapped = aes.DoFinal(aesKey);
            encryptedAesKey = rsa.ProcessBlock(wrapped, 0, wrapped.Length);
            preHashSet = true;
            return Ok;
        }

        byte SetFinalHash(byte[] r)
        {
            if (!InSignatureMode) return NotInSignatureMode;
            if (U16(r, 5) != 32) return InvalidValue;
            var signer = new RsaDigestSigner(new NullDigest(), NistObjectIdentifiers.IdSha256);
            signer.Init(true, keys.Private);
            signer.BlockUpdate(r, 7, 32);
            signedHash = signer.GenerateSignature();
            finalHashSet = true;
            mode = 13;
            confirmButton = 1;
            rsaSignStatus = 0;
            return Ok;
        }

        byte CopyData(byte id, byte[] a)
        {
            var publicKey = (RsaKeyParameters)keys.Public;
            var data = id switch
            {
                0 => encryptedAesKey,
                1 => signedHash,
                2 => new RsaPublicKeyStructure(publicKey.Modulus, publicKey.Exponent).GetEncoded(),
                3 => certificate,
                4 => Encoding.GetEncoding(28591).GetBytes(new X509Certificate2(certificate).ToString()),
                5 => CryptoIdInfos(),
                _ => null
            };
            if (data == null) return id == 0 ? PreHashNotSet : InvalidValue;
            transferRam = data;
            Put(a, 3, (uint)data.Length);
            return Ok;
        }

        static byte[] CryptoIdInfos()
        {
            var infos = new byte[1 + 67];
            infos[0] = 1;
            infos[1] = 1;
            Encoding.ASCII.GetBytes("PadHost RSA 2048").CopyTo(infos, 2);
            Put(infos, 64, (ushort)256, (ushort)256);
            return infos;
        }

        byte FileCommand(byte[] r, byte[] a)
        {
            switch (r[1])
            {
                case 0x40:
                    if (openFile != null) return FileAlreadyOpen;
                    var name = Name(r, 2, 20);
                    if (r[22] == 'r' && !files.ContainsKey(name) || r[22] != 'r' && r[22] != 'w') return FopenFailed;
                    if (r[22] == 'w') files[name] = new byte[0];
                    (openFile, openMode) = (name, r[22]);
                    return Ok;
                case 0x41:
                    if (openFile == null) return FileNotOpen;
                    openFile = null;
                    return Ok;
                case 0x42:
                    if (openFile == null || openMode != 'r') return FileNotOpen;
                    transferRam = files[openFile];
                    Put(a, 3, (uint)transferRam.Length);
                    return Ok;
                case 0x43:
                    if (openFile == null || openMode != 'w') return FileNotOpen;
                    if (transferRam.Length < U32(r, 2)) return InvalidAddress;
                    files[openFile] = files[openFile].Concat(transferRam.Take((int)U32(r, 2))).ToArray();
                    return Ok;
                case 0x44:
                    var (from, to) = (Name(r, 2, 20), Name(r, 22, 20));
                    if (!files.ContainsKey(from)) return FopenFailed;
                    files[to] = files[from];
                    files.Remove(from);
                    return Ok;
                case 0x45: return files.Remove(Name(r, 2, 20)) ? Ok : DeleteFailed;
                case 0x46:
                    var names = files.Keys.OrderBy(x => x).ToList();
                    if (names.Count <= directoryCursor)
                    {
                        directoryCursor = 0;
                        return NoDirectoryEntry;
                    }
                    var entry = names[directoryCursor++];
                    Put(a, 3, (uint)files[entry].Length, (uint)directoryCursor, Encoding.ASCII.GetBytes(entry).Take(19).ToArray());
                    return Ok;
                default:
                    Put(a, 3, (16 << 20) - files.Values.Sum(x => x.Length));
                    return Ok;
            }
        }

        byte SimpleDialog(byte[] r)
        {
            if (!colour) return NotImplemented;
            if (r[2] == 'm')
            {
                EnterMode(14, r[3]);
                return Ok;
            }
            if (mode != 14) return ActionNotAllowed;
            var resource = r[2] switch { (byte)'i' => Name(r, 8, 20), (byte)'F' => Name(r, 3, 20), _ => null };
            if (resource != null && !files.ContainsKey(resource) && !ramResources.ContainsKey(resource)) return FopenFailed;
            return "icuFt".Contains((char)r[2]) ? Ok : InvalidValue;
        }

        void SoftRestart()
        {
            (mode, transferRam, openFile, preHashSet, finalHashSet, rsaSignStatus) = (1, new byte[0], null, false, false, 1);
            ramResources.Clear();
            variables.Clear();
            sspReplies.Clear();
        }

        internal bool WriteBuffer(byte[] blocks)
        {
            lock (this)
            {
                for (var i = 0; i + Size <= blocks.Length; i += Size)
                {
                    var address = blocks[i + 2] | blocks[i + 3] << 8 | blocks[i + 4] << 16;
                    var length = Math.Min((int)blocks[i + 5], 59);
                    if (blocks[i + 1] != 0x37 || transferRam.Length < address + length) return false;
                    Array.Copy(blocks, i + 6, transferRam, address, length);
                }
                return true;
            }
        }

        /// <summary>
        /// SSP messages (grey pads have none): [component id, UInt16 length, payload]. Components:
        /// 0 container, 1 configuration handler, 2 display, 3 sign pad.
        /// </summary>
        internal bool SendSsp(byte[] message)
        {
            lock (this)
            {
                if (!colour || message.Length < 4 || (message[0] & 0x80) != 0 || message.Length < 3 + U16(message, 1)) return false;
                var p = message.Skip(3).Take(U16(message, 1)).ToArray();
                var answer = message[0] switch
                {
                    0 => p[0] == 0x10 ? new byte[] { 0x10, 1, 4, 2, 3, 5, 0x0B } : null,
                    1 => Configuration(p),
                    2 or 3 => SignPad(p),
                    _ => null
                } ?? new byte[] { p[0], 2 };
                var reply = new byte[3 + answer.Length];
                Put(reply, 0, message[0], (ushort)answer.Length, answer);
                sspReplies.Enqueue(reply);
                return true;
            }
        }

        internal byte[]? ReceiveSsp()
        {
            lock (this) return sspReplies.Count == 0 ? null : sspReplies.Dequeue();
        }

        static readonly byte[] Modes = { 1, 0, 5, 6, 7, 13, 14 };

        byte[]? SignPad(byte[] p)
        {
            switch (p[0])
            {
                case 0x12: return new byte[] { 0x12, 1, (byte)Modes.Length }.Concat(Modes).ToArray();
                case 0x13:
                    if (p.Length < 3 || Modes.Length <= p[1]) return new byte[] { 0x13, 3 };
                    var confirmation = Modes[p[1]] == 13;
                    if (p[2] == 0x12 && !confirmation || p[2] == 0x10 && confirmation)
                        return new byte[] { 0x13, 1, p[1], p[2] }.Concat(BitConverter.GetBytes((uint)(confirmation ? confirmButton : buttonEvent))).ToArray();
                    return p[2] == 0x10 ? new byte[] { 0x13, 1, p[1], p[2] } : new byte[] { 0x13, 3, p[1], p[2] };
                case 0x17:
                    SoftRestart();
                    return new byte[] { 0x17, 1 };
                default: return null;
            }
        }

        byte[]? Configuration(byte[] p)
        {
            switch (p[0])
            {
                case 0x13 when p.Length >= 62:
                    var name = Name(p, 2, 60);
                    var value = variables.TryGetValue(name, out var v) ? v : persisted.TryGetValue(name, out v) ? v : null;
                    if (value == null) return new byte[] { 0x13, 3 };
                    var answer = new byte[63];
                    Put(answer, 0, (byte)0x13, (byte)1, p[1], Encoding.ASCII.GetBytes(value).Take(59).ToArray());
                    return answer;
                case 0x14 when p.Length >= 61:
                    variables[Name(p, 1, 40)] = Name(p, 41, 20);
                    return new byte[] { 0x14, 1 };
                case 0x17 when p.Length >= 62:
                    if (!variables.TryGetValue(Name(p, 2, 60), out var current)) return new byte[] { 0x17, 3 };
                    persisted[Name(p, 2, 60)] = current;
                    return new byte[] { 0x17, 1 };
                default: return null;
            }
        }

        internal int PendingReports
        {
            get { lock (this) return reports.Count; }
        }

        internal void SetReceiving(Action<byte[]>? sink)
        {
            lock (this)
            {
                input = sink;
                StreamIfDue();
            }
        }

        /// <summary>
        /// Once per signature mode, with receiving on: the points (touch coordinates) as input
        /// reports 03, two samples each with the bitmap bytes their strokes changed (at most 40,
        /// a 0 and a count skip bytes; bytes left over follow in reports without samples), then,
        /// a second after the last report, the OK button.
        /// </summary>
        void StreamIfDue()
        {
            if (input == null || !InSignatureMode || streamed || samples.Count == 0) return;
            streamed = true;
            var queue = reports = new Queue<byte[]>();
            (ink, lastPixel) = (new byte[(bitmap.h + 7) / 8 * bitmap.w], null);
            var aes = CipherUtilities.GetCipher("AES/ECB/NoPadding");
            if (sessionKey != null) aes.Init(true, new KeyParameter(sessionKey));
            newInk.Clear();
            for (var i = 0; i < samples.Count || 0 < newInk.Count; i += 2)
            {
                var report = new byte[Size];
                if (i < samples.Count)
                {
                    var second = samples[Math.Min(i + 1, samples.Count - 1)];
                    if (i + 1 == samples.Count) second.z = 0;
                    Ink(samples[i]);
                    Ink(second);
                    Put(report, 1, (byte)3, packetCounter, samples[i].line, samples[i].x, samples[i].y, samples[i].z,
                        second.line, second.x, second.y, second.z);
                    if (preHashSet && sessionKey != null) Put(report, 3, aes.DoFinal(report, 3, 16));
                    report[62] = 1;
                }
                else Put(report, 1, (byte)3, packetCounter);
                packetCounter++;
                var (address, data) = TakeInk();
                Put(report, 19, address, (byte)data.Length, data);
                queue.Enqueue(report);
            }
            var sink = input;
            var entered = mode;
            var pressed = false;
            new Thread(() =>
            {
                while (true)
                {
                    byte[]? next;
                    lock (this)
                    {
                        if (mode != entered || input != sink || reports != queue)
                        {
                            queue.Clear();
                            return;
                        }
                        if (queue.Count == 0 && pressed)
                        {
                            buttonEvent = 1;
                            return;
                        }
                        next = queue.Count == 0 ? null : queue.Peek();
                    }
                    if (next == null)
                    {
                        Thread.Sleep(1000);
                        pressed = true;
                        continue;
                    }
                    sink(next);
                    lock (this) queue.Dequeue();
                    Thread.Sleep(2);
                }
            }) { IsBackground = true }.Start();
        }

        void Ink((ushort line, ushort x, ushort y, ushort z) sample)
        {
            if (sample.z == 0)
            {
                lastPixel = null;
                return;
            }
            var area = SignArea;
            var (x, y) = ((sample.x * Frame.w / Frame.touchW - area.x) * bitmap.w / area.w,
                (sample.y * Frame.h / Frame.touchH - area.y) * bitmap.h / area.h);
            var (x0, y0) = lastPixel is { } last && last.line == sample.line ? (last.x, last.y) : (x, y);
            var n = Math.Max(1, Math.Max(Math.Abs(x - x0), Math.Abs(y - y0)));
            for (var k = 0; k <= n; k++)
            {
                var (px, py) = (x0 + (x - x0) * k / n, y0 + (y - y0) * k / n);
                if (px < 0 || py < 0 || bitmap.w <= px || bitmap.h <= py || (ink[py / 8 * bitmap.w + px] & 1 << py % 8) != 0) continue;
                ink[py / 8 * bitmap.w + px] |= (byte)(1 << py % 8);
                newInk.Add(py / 8 * bitmap.w + px);
            }
            lastPixel = (x, y, sample.line);
        }

        (ushort address, byte[] data) TakeInk()
        {
            var data = new List<byte>();
            var at = newInk.Count == 0 ? 0 : newInk.Min;
            var address = (ushort)at;
            foreach (var index in newInk.ToList())
            {
                var skip = new List<byte>();
                for (var gap = index - at; 0 < gap; gap -= Math.Min(gap, 255))
                    skip.AddRange(new[] { (byte)0, (byte)Math.Min(gap, 255) });
                if (40 < data.Count + skip.Count + 1) break;
                data.AddRange(skip);
                data.Add(ink[index]);
                at = index + 1;
                newInk.Remove(index);
            }
            return (address, data.ToArray());
        }
    }
}
