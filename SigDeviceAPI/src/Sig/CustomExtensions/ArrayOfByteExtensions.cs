/*
 * Helpers for building and reading byte buffers: copying values in, appending, zero-padding,
 * reading and writing fixed-width integers at an offset, and hex formatting. The integer reads and
 * writes go through BitConverter, so their byte order is the machine's own
 * (BitConverter.IsLittleEndian), not a fixed wire order.
 */
using System;

namespace Sig.CustomExtensions
{
    internal static class ArrayOfByteExtensions
    {
        /// <summary>
        /// Overwrites the front of array with values and leaves the remaining bytes as they were;
        /// if array is shorter than values, CopyTo throws ArgumentException.
        /// </summary>
        public static void Assign(this byte[] array, byte[] values)
        {
            values.CopyTo(array, 0);
        }

        /// <summary>
        /// Grows dstArray and puts array's bytes after its old content; e.g. 3 bytes appended to a
        /// 5-byte dstArray give 8 bytes, with the new ones at indices 5 to 7. An empty source
        /// throws.
        /// </summary>
        public static void AppendTo(this byte[] array, ref byte[] dstArray)
        {
            if (0 == array.Length)
            {
                throw new System.ArgumentException("Invalid array Length");
            }

            // The old length is saved before the resize because it is the offset where the
            // appended bytes go.
            int dstArrayLength = dstArray.Length;
            int size = array.Length + dstArray.Length;

            // Array.Resize allocates a new array and copies the old bytes into it; the ref
            // parameter hands that new array back to the caller.
            System.Array.Resize(ref dstArray, size);
            System.Buffer.BlockCopy(array, 0, dstArray, dstArrayLength, array.Length);
        }

        /// <summary>
        /// Returns a new MaxSize array with array's bytes at the front and zeros after them; e.g. 3
        /// bytes padded to 8 give the 3 bytes then five zeros. If MaxSize is smaller than
        /// array.Length, CopyTo throws.
        /// </summary>
        public static byte[] ZeroPadding(this byte[] array, int MaxSize)
        {
            byte[] dst = new byte[MaxSize];
            array.CopyTo(dst, 0);
            return dst;
        }

        public static byte ReadByte(this byte[] array, int startIndex)
        {
            return array[startIndex];
        }

        internal static ushort ReadUInt16(this byte[] array, int startIndex)
        {
            return System.BitConverter.ToUInt16(array, startIndex);
        }

        internal static uint ReadUInt32(this byte[] array, int startIndex)
        {
            return System.BitConverter.ToUInt32(array, startIndex);
        }

        public static void WriteByte(this byte[] array, int startIndex, byte value)
        {
            // Writes the single byte value at startIndex.
            array[startIndex] = value;
        }

        internal static void WriteUInt16(this byte[] array, int startIndex, ushort value)
        {
            System.BitConverter.GetBytes(value).CopyTo(array, startIndex);
        }

        internal static void WriteUInt32(this byte[] array, int startIndex, uint value)
        {
            System.BitConverter.GetBytes(value).CopyTo(array, startIndex);
        }

        /// <summary>
        /// BitConverter.ToString yields upper-case byte pairs separated by dashes, e.g. "0A-FF".
        /// </summary>
        public static string ToHexString(this byte[] array)
        {
            return System.BitConverter.ToString(array);
        }
    }
}
