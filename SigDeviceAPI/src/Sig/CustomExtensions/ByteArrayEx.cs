using LanguageExt;
using LanguageExt.Common;
using LanguageExt.Pipes;
using System;
using System.Buffers.Binary;
using System.IO;
using static LanguageExt.Prelude;

namespace Sig.CustomExtensions;

internal static class ByteArrayEx
{
    /// <summary>
    /// Break a byte array into an immutable sequence of arrays of identical length.
    /// </summary>
    /// <param name="buffer">The buffer to chunk.</param>
    /// <param name="chunkSize">The size of chunks.</param>
    /// <returns></returns>
    /// <remarks>
    /// We could provide lazy evaluation by making sure the prefix resizing operation
    /// (from the main MemoryStream reference) happens only when we materialize the IEnumerator.
    /// So this extension would return a Seq<Value<byte[]>> instead.
    /// </remarks>
    internal static Seq<byte[]> Chunk(this byte[] buffer, int chunkSize)
    {
        // An empty sequence is also the result for a chunk size below one, since no chunk could
        // make progress.
        var chunks = Seq<byte[]>();
        if (chunkSize < 1) return chunks;
        using var stream = new MemoryStream(buffer);
        // Each chunk is the chunk size or whatever remains; e.g. 10 bytes in chunks of 4 give 4, 4
        // and 2.
        int count() => (int)Math.Min(chunkSize, stream.Length - stream.Position);
        // The loop ends once the stream position reaches its length, so an empty buffer yields an
        // empty sequence.
        while (0 < count())
        {
            var k = new byte[count()];
            stream.Read(k, 0, count());
            chunks = chunks.Add(k);
        }
        return chunks;
    }

    /// <summary>
    /// Split a byte array on its `at` position.
    /// </summary>
    /// <param name="buffer">The buffer to split.</param>
    /// <param name="at">The *index* of the tail's head in the original array.</param>
    /// <returns></returns>
    internal static (byte[] Head, byte[] Tail) Split(this byte[] buffer, int at)
    {
        byte[] GetHead(byte[] d, int headLength)
        {
            var head = new byte[headLength];
            if (0 < headLength)
                Buffer.BlockCopy(d, 0, head, 0, headLength);
            return head;
        }
        byte[] GetTail(byte[] f, int headLength)
        {
            var tailLength = Math.Max(0, f.Length - headLength);
            var tail = new byte[tailLength];
            if (0 < tailLength)
                Buffer.BlockCopy(f, headLength, tail, 0, tailLength);
            return tail;
        }
        // A negative split index is treated as zero, so the head always holds at least the first
        // byte of a non-empty buffer.
        at = Math.Max(0, at);
        // The head runs through index `at` inclusive; e.g. 5 bytes split at 1 give a 2-byte head
        // and a 3-byte tail. An index past the end gives the whole buffer as head and an empty
        // tail.
        var substrLength = Math.Min(buffer.Length, 1 + at);
        var (head, tail) = (GetHead(buffer, substrLength), GetTail(buffer, substrLength));
        return (head, tail);
    }

    /// <summary>
    /// Make a copy of the byte array.
    /// </summary>
    /// <param name="head">The byte array to copy.</param>
    /// <returns>A fresh copy of the original byte array.</returns>
    internal static byte[] Copy(this byte[] head)
    {
        if (0 > head.Length) return Empty();
        // Resizing to the array's own length produces a new array with the same bytes, leaving the
        // input unshared with the result.
        return TryResize(head, head.Length).Match(identity, Empty());
    }

    /// <summary>
    /// Append the origin array with a tail.
    /// </summary>
    /// <param name="head">The original array.</param>
    /// <param name="tail">The byte array to append at the end.</param>
    /// <returns></returns>
    internal static byte[] AppendTail(
        this byte[] head,
        byte[] tail)
    {
        // An exception, such as a null argument, gives an empty array instead of being thrown.
        return TryAppendTail(head, tail).Match(identity, Empty());
    }

    private static Try<byte[]> TryAppendTail(byte[] head, byte[] tail)
    {
        return () =>
        {
            var result = new byte[head.Length + tail.Length];
            Buffer.BlockCopy(head, 0, result, 0, head.Length);
            Buffer.BlockCopy(tail, 0, result, head.Length, tail.Length);
            return result;
        };
    }

    /// <summary>
    /// Shrink or enlarge a byte array.
    /// </summary>
    /// <param name="head">The array to resize.</param>
    /// <param name="length">The final length of the array.</param>
    /// <returns>The resized byte array.</returns>
    internal static byte[] Resize(this byte[] head, int length)
    {
        // A negative length gives an empty array rather than an exception.
        if (0 > length) return Empty();
        return TryResize(head, length).Match(identity, Empty());
    }

    private static Try<byte[]> TryResize(byte[] head, int length)
    {
        return () =>
        {
            var result = new byte[length];
            // Only the overlapping part is copied: shrinking drops trailing bytes and growing pads
            // with zeroes.
            Buffer.BlockCopy(head, 0, result, 0, Math.Min(head.Length, length));
            return result;
        };
    }

    private static byte[] Empty()
    {
        return System.Array.Empty<byte>();
    }

    /// <summary>
    /// Access an array element safely.
    /// </summary>
    /// <param name="xs">The array to investigate.</param>
    /// <param name="k">The index.</param>
    /// <typeparam name="T">The application type.</typeparam>
    /// <returns>None() if the index isn't suited to the input array. Some(value) otherwise.</returns>
    internal static Option<T> ElementAtOrNone<T>(this T[] xs, int k)
    {
        // An index outside the array, negative or too large, gives None instead of throwing.
        if (0 > k || k >= xs.Length) return None;
        return Some(xs[k]);
    }

    /// <summary>
    /// Read an unsigned short int from an array of bytes.
    /// </summary>
    /// <param name="array">Buffer containing the bytes expected as an unsigned short int.</param>
    /// <param name="offset">Starting point within the buffer.</param>
    /// <returns>A None() value if the operation fails. Some(value) otherwise.</returns>
    internal static Option<ushort> ReadUInt16(this byte[] array, int offset)
    {
        // BitConverter reads in the machine's byte order; an offset too close to the end throws
        // and becomes None.
        return Try(() => BitConverter.ToUInt16(array, offset))
            .Match(Some, None);
    }

    /// <summary>
    /// Read an unsigned long int from an array of bytes.
    /// </summary>
    /// <param name="array">Buffer containing the bytes expected as an unsigned long int.</param>
    /// <param name="startIndex">Starting point within the buffer.</param>
    /// <returns>A None() value if the operation fails. Some(value) otherwise.</returns>
    internal static Option<uint> ReadUInt32(this byte[] array, int startIndex)
    {
        return Try(() => BitConverter.ToUInt32(array, startIndex))
            .Match(Some, None);
    }

    public static void WriteByte(this byte[] array, int startIndex, byte value)
    {
        // Exactly one byte is written, at startIndex.
        array[startIndex] = value;
    }

    internal static void WriteUInt16(this byte[] array, int startIndex, ushort value)
    {
        BitConverter.GetBytes(value).CopyTo(array, startIndex);
    }

    internal static string ToHexString(this byte[] array)
    {
        return null != array ? BitConverter.ToString(array) : string.Empty;
    }

    /// <summary>
    /// Moves every byte one place toward index zero, dropping the first byte and writing zero into
    /// the last place; the length stays the same.
    /// </summary>
    internal static unsafe void LeftShift(this byte[] buffer)
    {
        if (null == buffer || 0 >= buffer.Length)
            return;
        fixed (byte* ptr = buffer)
        {
            var p = ptr;
            for (var i = 0; i < buffer.Length - 1; i++)
            {
                *p = p[1];
                p++;
            }
            *p = 0;
        }
    }

    /// <summary>
    /// An all-zero array counts as absent; an empty array also gives None because ForAll holds on
    /// no elements.
    /// </summary>
    internal static Option<byte[]> NoneIfFilledWithZeroes(this byte[] octets) =>
        octets.ForAll(b => 0 == b) ? None : Some(octets);

}
