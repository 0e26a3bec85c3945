/*
 * Wraps a pointer from Marshal.AllocHGlobal as a tree node that releases it with FreeHGlobal.
 */
using LanguageExt;
using System;
using System.Runtime.InteropServices;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    /**
    * An unmanaged pointer which allocator is AllocHGlobal.
    */
    public sealed class HGlobalToFree : AddressableToFree
    {
        private HGlobalToFree(IntPtr pointer) : base(pointer)
        {
        }

        public static HGlobalToFree Of(IntPtr pointer) =>
            new(pointer);

        /// <summary>
        /// Used for memory from ToHGlobal and PtrArrayMarshal.ToArray, both AllocHGlobal
        /// allocations.
        /// </summary>
        private protected override void FreeThis() => Marshal.FreeHGlobal(toFree);
    }
}
