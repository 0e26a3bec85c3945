using System;
using System.Runtime.InteropServices;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    public static class Exports
    {
        [UnmanagedCallersOnly]
        public static int Free(IntPtr ptr)
        {
            // A pointer not found in the tree frees the whole tree instead; the result is always
            // 1.
            MemoryTree.Free(ptr);
            return true.ToInt();
        }

        [UnmanagedCallersOnly]
        public static int FreeAll()
        {
            MemoryTree.Free();
            return true.ToInt();
        }

        /// <summary>
        /// Returns the code last stored through LastError.SetReturn, or 0 if none was set.
        /// </summary>
        [UnmanagedCallersOnly]
        public static int GetLastSigError() =>
            LastError.Get();

        /**
         * DOC START
         * 
         * Subtract b from a.
         * @param a the minuend
         * @param b the subtrahend
         * @return the difference of subtracting b from a
         * 
         * DOC END
         */
        [UnmanagedCallersOnly]
        public static int Subtract(int a, int b) => a - b;

        [UnmanagedCallersOnly]
        public static IntPtr GetHello() => StringMarshal
            .ToUnmanagedString("hello!")
            .IfNone(IntPtr.Zero);

        /// <summary>
        /// Returns the pointer unchanged; nothing is copied or allocated.
        /// </summary>
        [UnmanagedCallersOnly]
        public static IntPtr Echo(IntPtr text) => text;
    }
}
