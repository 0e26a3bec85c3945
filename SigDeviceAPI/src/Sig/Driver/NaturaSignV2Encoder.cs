using System.Collections.Immutable;
using System.Linq;
using LanguageExt;
using static LanguageExt.Prelude;
using System;

namespace Sig.Driver
{
    /// <summary>
    /// Binary layout: each element gives 12 Int32 values, which is 48 bytes. The order is
    /// X1,Y1,Z1,F1,Line1,T1 and then the same for the second sample.
    /// </summary>
    static class NaturaSignV2Encoder
    {
        /// <summary>
        /// Act as an class extension and prepares the binary data container that will be sent to the device.
        /// </summary>
        /// <returns>A sequence of twelve 32-bit values per frame.</returns>
        internal static byte[] ToNaturaSignV2(this BioDataFrames bioDataFrames) =>
            ToNaturaSignV2(bioDataFrames.BioDataExFrames.ToImmutableList());

        /// <summary>
        /// Act as an class extension and prepares the binary data container that will be sent to the device.
        /// </summary>
        /// <returns>A sequence of twelve 32-bit values per frame.</returns>
        internal static byte[] ToNaturaSignV2(this ImmutableList<BioBlockFT> bioDataExFrames) =>
            bioDataExFrames.ToInt32Sequence().ToByteSequence().ToArray();

        /// <summary>
        /// BitConverter uses host byte order, which is little-endian on the usual Windows
        /// platforms.
        /// </summary>
        internal static ImmutableList<byte> ToByteSequence(this ImmutableList<int> theList) =>
            theList.Aggregate(ImmutableList.Create<byte>(), (seq, next) => seq.AddRange(BitConverter.GetBytes(next)));

        internal static ImmutableList<int> ToInt32Sequence(this ImmutableList<BioBlockFT> bioDataExFrames) =>
            bioDataExFrames.Aggregate(ImmutableList.Create<int>(), (seq, next) => seq.AddRange(new[]
            {
                next.biodata.X1, next.biodata.Y1, next.biodata.Z1, next.F1, next.biodata.LineNumber1, next.T1,
                next.biodata.X2, next.biodata.Y2, next.biodata.Z2, next.F2, next.biodata.LineNumber2, next.T2
            }));
    }
}
