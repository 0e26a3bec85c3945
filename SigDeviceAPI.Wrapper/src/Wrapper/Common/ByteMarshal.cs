using System.IO;
using LanguageExt;
using System;
using System.Runtime.InteropServices;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    public static class ByteMarshal
    {
        /**
         * Converts the passed in bytes to a new System.IO.MemoryStream.
         */
        public static MemoryStream ToMemoryStream(byte[] octets) =>
            new(octets);

        /**
         * Converts the passed in array of bytes into an unmanaged array,
         * prefixes it with a 32-bit integer denoting the length,
         * and returns a pointer to the head of this new array.
         */
        public static IntPtr ToLengthPrefixedHArray(byte[] octets)
        {
            // Four extra bytes hold the Int32 length ahead of the data; e.g. 10 bytes allocate 14,
            // with data at head + 4. The caller owns the block and releases it with FreeHGlobal.
            var head = Marshal.AllocHGlobal(octets.Length + 4);
            Marshal.WriteInt32(head, octets.Length);
            Marshal.Copy(octets, 0, head + 4, octets.Length);
            return head;
        }

        /**
         * Requires that the passed pointer points to memory we know to be
         * correctly typed as a length-prefixed array (see
         * #ToLengthPrefixedHArray). The length is presumed to precede the data
         * in memory by four bytes. If the passed pointer is a zero-pointer this
         * will return 'none'. Otherwise it will return 'some' byte array copy
         * of the unmanaged memory at the pointer location.
         */
        public static Option<byte[]> FromLengthPrefixedHArray(IntPtr document) =>
            document != IntPtr.Zero
                ? FromHArray(
                        IntPtr.Add(document, 4),
                        Marshal.ReadInt32(document))
                : Option<byte[]>.None;

        public static Option<byte[]> FromHArray(IntPtr head, int length)
        {
            // A zero or negative length, or a zero pointer, gives none, so an empty array never
            // comes back as some.
            if (length > 0 && head != IntPtr.Zero)
            {
                var dest = new byte[length];
                Marshal.Copy(head, dest, 0, length);
                return dest;
            }
            return None;
        }


        /**
         * Copies the passed array of bytes to an unmanaged array, which it then
         * returns a pointer to.
         */
        public static IntPtr ToHArray(byte[] data)
        {
            // The caller releases this with FreeHGlobal; no length is stored, so the size must be
            // passed separately.
            var ptr = Marshal.AllocHGlobal(data.Length);
            Marshal.Copy(data, 0, ptr, data.Length);
            return ptr;
        }
    }
}
