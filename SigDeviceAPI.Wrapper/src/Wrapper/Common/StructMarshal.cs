/*
 * Copies a struct into newly allocated AllocHGlobal memory; the caller owns it and must free it,
 * for example by wrapping it in HGlobalToFree.
 */
using LanguageExt;
using System;
using System.Runtime.InteropServices;
using static Sig.Wrapper.Common.F;

namespace Sig.Wrapper.Common
{
    public static class StructMarshal
    {
        public static IntPtr ToHGlobal<T>(this T t) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var hGlobal = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(t, hGlobal, false);
            return hGlobal;
        }
    }
}
