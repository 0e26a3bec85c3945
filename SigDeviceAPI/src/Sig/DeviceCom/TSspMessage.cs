/*
 * Holds one SSP message as a header and a payload, builds it from a length or a struct, and
 * converts it to and from bytes. The Initialise methods set the header through TSspHeader and size
 * the payload to match. Parse reads the header and copies the payload from the bytes after it;
 * Generate writes the header and appends the payload. IsValid requires the payload length to equal
 * the length the header states.
 */
using System;
using System.Runtime.InteropServices;
using Sig.CustomExtensions;

namespace Sig.DeviceCom {
    [StructLayout(LayoutKind.Auto, Pack = 1)]
    internal struct TSspMessage {
        /// <summary>
        /// Array.Resize keeps the old elements, so Clear zeroes them; a length of 0 leaves an empty
        /// array, not null.
        /// </summary>
        internal void InitialisePayload(uint PayloadLength = 0) {
            Array.Resize(ref Payload, (int)PayloadLength);
            if (PayloadLength < 1) return;

            Array.Clear(Payload, 0, (int)PayloadLength);
        }

        /// <summary>
        /// payloadLength may be up to 65536 and componentId up to 127; beyond either limit it
        /// throws before the header changes.
        /// </summary>
        internal void InitialiseSspMessage(uint payloadLength, uint componentId = 0) {
            if (65536 < payloadLength)
                throw new ArgumentOutOfRangeException($"Maximum message size = 65536 requested: {payloadLength}");

            if (127 < componentId) {
                throw new ArgumentOutOfRangeException($"Maximum component id = 127 requested: {componentId}");
            }

            Header.InitialiseSspMessage(payloadLength, componentId);
            InitialisePayload(payloadLength);
        }

        /// <summary>
        /// The payload length comes from Marshal.SizeOf of T, then the payload is replaced by the
        /// bytes that ToByteArray gives for it.
        /// </summary>
        internal void InitialiseSSPMessage<T>(T payload, uint ComponentId = 0) where T : struct {
            var sz = (uint)Marshal.SizeOf(typeof(T));
            InitialiseSspMessage(sz, ComponentId);
            var parameter = payload;
            Payload = parameter.ToByteArray();
        }

        /// <summary>
        /// Does the same as InitialiseSSPMessage on a new message and returns it.
        /// </summary>
        internal static TSspMessage FromPayload<T>(T payLoad, uint ComponentId = 0) where T : struct {
            var r = new TSspMessage();
            var sz = (uint)Marshal.SizeOf(typeof(T));
            r.InitialiseSspMessage(sz, ComponentId);
            r.Payload = payLoad.ToByteArray();
            return r;
        }

        internal void InitialiseCompatibilityMessage(uint PayloadLength,
            TSspMessageCompatibilityType MessageCompatibilityType) {
            // Starts from an empty message, so nothing from the old one carries over, even when
            // the size check throws.
            this = new TSspMessage();
            if (64 < PayloadLength)
                throw new ArgumentOutOfRangeException(
                    $"Maximum message size = 64 requested: {PayloadLength}");
            

            Header.InitialiseCompatibilityMessage(PayloadLength, MessageCompatibilityType);
            InitialisePayload(PayloadLength);
        }

        /// <summary>
        /// Null when there is no payload.
        /// </summary>
        internal TResult? GetPayload<TResult>() where TResult : struct => Payload?.ToStructure<TResult>();

        internal bool IsValid() {
            var isvalid = false;
            if (Payload != null) {
                isvalid = Header.IsValid && Payload.Length == Header.GetPayloadLength();
            }

            return isvalid;
        }

        /// <summary>
        /// if error returns LanguageExt.Prelude.None
        /// </summary>
        internal static LanguageExt.Option<TSspMessage> Parse(byte[] buffer)
        {
            var p = new TSspMessage();
            // Some only when the instance Parse returned false, which it does only after copying a
            // payload.
            if (!p.Parse(buffer)) return LanguageExt.Prelude.Some(p);

            return LanguageExt.Prelude.None;
        }


        /// <summary>
        /// Note: Parse is not a Nice name to use, prefer Prelude.Optional.
        /// </summary>
        internal bool Parse(byte[] buffer, int startIndex = 0) {
            // Returns true when it stops early: Header.Parse gave true, or the buffer holds less
            // than the whole message. Returns false after the payload was copied. The message is
            // reset first, so an early stop leaves an empty message.
            this = new TSspMessage();
            if (Header.Parse(buffer, startIndex))
                return true; // done processing
            
            if (buffer.Length-startIndex < Header.GetMessageLength())
                return true; // done processing


            if (Header.MessageType == TSspMessageType.SMT_COMPATIBILITY) {
                InitialisePayload(Header.CompatibilityHeader.Length);
                if (Payload == null) {
                    logger.Error( "Payload missing.");
                    return false;
                }

                // Compatibility payloads start one byte after startIndex; SSP payloads start three
                // bytes after it.
                Array.Copy(buffer, startIndex + 1, Payload, 0,
                    Payload.Length);
            } else {
                InitialisePayload(Header.SspHeader.Length);
                if (Payload == null) {
                    logger.Error( "Payload missing.");
                    return false;
                }

                Array.Copy(buffer, startIndex + 3, Payload, 0, Payload.Length);
            }

            return false; // done not fully processing
        }
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        internal byte[] Generate() {
            // The result holds the whole message: the header first, then the payload from
            // headerSize. Returns null when there is no payload.
            var messageLength = Header.GetMessageLength();
            var headerSize = Header.GetHeaderLength();
            var result = new byte[messageLength];

            Header.Generate(ref result);
            if (Payload == null) {
                logger.Error( "Payload missing.");
                return null;
            }

            Array.Copy(Payload, 0, result, headerSize, Payload.Length);
            return result;
        }

        /// <summary>
        /// Throws when the buffer has no room at startIndex, or too little for the message. A
        /// failed Generate is only logged, and the buffer is left unchanged.
        /// </summary>
        internal void Generate(byte[] buffer, int startIndex = 0) {
            if (buffer.Length - startIndex < 1)
                throw new ArgumentOutOfRangeException(@"not enough space in buffer");

            var g = Generate();
            if ( g is null) {
                logger.Error( "Generation failed.");
                return;
            }

            if (buffer.Length - startIndex < g.Length)
                throw new ArgumentOutOfRangeException(@"not enough space in buffer needed: " + g.Length);

            g.CopyTo(buffer, startIndex);
        }


        internal TSspHeader Header;

        internal byte[] Payload;
    }
}
