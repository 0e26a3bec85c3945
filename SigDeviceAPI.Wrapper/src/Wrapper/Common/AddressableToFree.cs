using System;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    /**
    * An addresable node in the MemoryTree, which frees its data when the parent
    * process frees it.
    */
    public abstract class AddressableToFree : MemoryToFree
    {
        private protected readonly IntPtr toFree;

        private protected AddressableToFree(IntPtr toFree) =>
            this.toFree = toFree;

        /**
         * At least pointer to the unmanaged memory allocated to the structure.
         * The implement class may decide to return another pointer which
         * requires to be unpacked.
         */
        public virtual IntPtr GetPointer() => toFree;

        private protected override void LogFree() => LogInfo("");

        /// <summary>
        /// Lets a node stand in for an IntPtr; the value is GetPointer(), the same one MemoryTree
        /// matches on when freeing by pointer.
        /// </summary>
        public static implicit operator IntPtr(AddressableToFree x) =>
            x.GetPointer();
    }
}
