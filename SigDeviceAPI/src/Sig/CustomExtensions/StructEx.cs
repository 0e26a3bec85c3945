/*
 * Converts structs to byte arrays and back by marshalling them through a temporary unmanaged
 * block, which is always freed in finally. Failures yield null; the "2" variants wrap those
 * results as Option, with null becoming None.
 */
using System;
using System.Runtime.InteropServices;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.CustomExtensions;

internal static class StructEx
{
    internal static Option<byte[]> ToByteArray2<T>(this T structure) where T : struct =>
        Optional(structure.ToByteArray());
    
    public static byte[] ToByteArray<T>(this T structure) where T : struct
    {
        IntPtr? buffer = null;
        try
        {
            var size = Marshal.SizeOf(typeof(T));
            buffer = Marshal.AllocHGlobal(size);
            // Passing false writes the structure without releasing prior contents, since the
            // freshly allocated block holds none.
            Marshal.StructureToPtr(structure, buffer.Value, false);
            var bytes = new byte[size];
            // The array size is the marshalled size from Marshal.SizeOf, which can differ from the
            // managed layout.
            Marshal.Copy(buffer.Value, bytes, 0, size);
            return bytes;
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (buffer != null)
                Marshal.FreeHGlobal(buffer.Value);
        }
    }
    
    internal static Option<T> ToStructure2<T>(this byte[] byteArray) where T : struct =>
        Optional(byteArray.ToStructure<T>());
    
    internal static T? ToStructure<T>(this byte[] byteArray) where T : struct
    {
        IntPtr? buffer = null;
        try
        {
            // The size is measured on a default instance; a longer array is truncated to that
            // size, and the extra bytes are ignored.
            var size = Marshal.SizeOf<T>(Activator.CreateInstance<T>());
            buffer = Marshal.AllocHGlobal(size);
            var copyLength = Math.Min(byteArray.Length, size);
            Marshal.Copy(byteArray, 0, buffer.Value, copyLength);
            return Marshal.PtrToStructure<T>(buffer.Value);
        }
        catch (Exception)
        {
            return null;
        }
        finally
        {
            if (buffer != null)
                Marshal.FreeHGlobal(buffer.Value);
        }
    }
}
