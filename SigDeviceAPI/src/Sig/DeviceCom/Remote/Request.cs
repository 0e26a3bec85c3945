using LanguageExt;

namespace Sig.DeviceCom.Remote
{
    /// <summary>
    /// One call to the remote host: a TPackageHead of type TYP_COMMAND followed by the arguments
    /// (see TCPWrapper for each function's payload).
    /// </summary>
    class Request : Message
    {
        static int sequence;
        readonly MemoryStream arguments = new();

        Request(TPackageHead head) : base(head)
        {
        }

        /// <summary>
        /// The message id is the request's number in this process, shifted left by 8, plus the function id.
        /// </summary>
        internal static Request Of(TFunctionID functionId)
        {
            var id = (uint)Interlocked.Increment(ref sequence) << 8 | (byte)functionId;
            return new Request(new TPackageHead
            {
                utype = (UInt16)PacketType.TYP_COMMAND,
                uVersion = TCP_CYTRIX_Version,
                ulMessageID = id,
                uDataLen = (uint)TPackageHead.Size,
                uPackLen = (uint)TPackageHead.Size
            });
        }

        internal TPackageHead messageHead => head;

        /// <summary>
        /// Appends each number as a UInt32, little-endian.
        /// </summary>
        internal Request With(params uint[] values)
        {
            foreach (var v in values) With(BitConverter.GetBytes(v));
            return this;
        }

        internal Request With(byte[] data)
        {
            arguments.Write(data, 0, data.Length);
            head.uDataLen = head.uPackLen = (uint)(TPackageHead.Size + arguments.Length);
            return this;
        }

        internal byte[] ToArray() => head.ToArray().Concat(arguments.ToArray()).ToArray();

        public static implicit operator byte[](Request x) => x.ToArray();
    }

    partial class Reply
    {
        /// <summary>
        /// The bytes this reply took in the stream: header and payload.
        /// </summary>
        internal int Size => TPackageHead.Size + payload.Count;

        internal TPackageHead Header => head;

        internal Seq<byte> PayLoad => payload;
    }
}
