/*
 * Converts between .NET strings and BSTRs; the unmanaged copy must be freed with FreeBSTR, as
 * StringToFree does.
 */
using LanguageExt;
using System;
using System.Runtime.InteropServices;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    public static class StringMarshal
    {
        public static Option<IntPtr> ToUnmanagedString(string text) =>
            Optional(text).Filter(x => x != null)
                .Map(x => Marshal.StringToBSTR(x));

        /// <summary>
        /// A first UTF-16 unit of zero makes an empty string return None.
        /// </summary>
        public static Option<string> ToManagedString(IntPtr ptr) =>
            Optional(ptr).Filter(x => x != IntPtr.Zero)
                .Filter(x => Marshal.ReadInt16(x) != 0)
                .Map(x => Marshal.PtrToStringBSTR(x));
    }
}
