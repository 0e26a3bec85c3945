using LanguageExt;
using System.Runtime.InteropServices;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    /**
    * An object which has a managed lifetime and a type known at runtime.
    */
    public sealed class ManagedToFree<T> : MemoryToFree
    {
        /// <summary>
        /// Not addressable, so freeing by pointer never selects this node; it goes only with an
        /// earlier node or the whole tree.
        /// </summary>
        public readonly T t;

        private ManagedToFree(T t) => this.t = t;

        public static ManagedToFree<T> Of(T t) =>
            new(t);

        private protected override void FreeThis() =>
            GCHandleToFree.Of(GCHandle.Alloc(t)).Free();

        private protected override void LogFree() => LogInfo(t);
    }
}
