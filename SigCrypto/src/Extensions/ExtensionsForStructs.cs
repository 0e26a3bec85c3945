/*
 * Copies sequential-layout structs to and from byte arrays through a temporary unmanaged buffer
 * sized by Marshal.SizeOf; for BioBlock that size is 16 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.Crypto.Extensions
{
    [Obsolete("Might be removed in a later version.")]
    public static class ExtensionsForStructs
    {
        [Obsolete("Might be removed in a later version.")]
        public static byte[] ToByteArray<T>(this T structure) where T : struct
        {
            var size = Marshal.SizeOf(typeof(T));
            var byteArray = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            // fDeleteOld is false because the buffer is freshly allocated and holds no earlier
            // structure.
            Marshal.StructureToPtr(structure, ptr, false);
            Marshal.Copy(ptr, byteArray, 0, size);
            Marshal.FreeHGlobal(ptr);
            return byteArray;
        }

        [Obsolete("Might be removed in a later version.")]
        public static T ToStructure<T>(this byte[] byteArray) where T : struct
        {
            var structure = new T();
            var size = Marshal.SizeOf(structure);
            var ptr = Marshal.AllocHGlobal(size);
            // Reads exactly the struct's size from the start of the array; a shorter array makes
            // the copy throw, and extra bytes are ignored.
            Marshal.Copy(byteArray, 0, ptr, size);
            var result = Marshal.PtrToStructure<T>(ptr);
            Marshal.FreeHGlobal(ptr);
            return result;
        }
    }
}
