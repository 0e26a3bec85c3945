/*
 * Keeps a GCHandle in the memory tree as its IntPtr, so it can be located by pointer, and frees
 * the handle when the tree releases the node.
 */
using LanguageExt;
using System.Runtime.InteropServices;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    /**
    * An object which has a managed lifetime but whose identity is communicated
    * as a pointer.
    */
    public sealed class GCHandleToFree : AddressableToFree
    {
        private GCHandleToFree(GCHandle handle)
            : base(GCHandle.ToIntPtr(handle))
        {
        }

        public static GCHandleToFree Of(GCHandle handle) =>
            new(handle);

        /// <summary>
        /// Rebuilds the handle from the stored pointer; MemoryToFree.Free calls LogFree, which uses
        /// this, before FreeThis, while the handle is still allocated.
        /// </summary>
        public GCHandle GetHandle() => GCHandle.FromIntPtr(base.GetPointer());
            
        private protected override void FreeThis()
        {
            Some(toFree)
                .Map(ptr => GCHandle.FromIntPtr(ptr))
                .Filter(handle => handle.IsAllocated)
                .Iter(handle => handle.Free());
        }

        private protected override void LogFree() => LogInfo(GetHandle());
    }
}
