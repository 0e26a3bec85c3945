using LanguageExt;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;
using System.Runtime.InteropServices;

namespace Sig.Wrapper.Common
{
    /**
    * A node in the MemoryTree.
    */
    public abstract partial class MemoryToFree
    {
        /// <summary>
        /// Each node holds at most one child, so the tree is a single chain and Add appends at its
        /// tail.
        /// </summary>
        internal Option<MemoryToFree> child;

        private protected abstract void FreeThis();
        private protected abstract void LogFree();

        /**
        * Adds the passed in MemoryToFree into the MemoryTree. If this
        * MemoryToFree object is freed directly or by the tree, its children
        * will also be freed.
        */
        public Unit Add(MemoryToFree toFree) =>
            child.Match(
                x => x.Add(toFree),
                () => {
                    child = Optional(toFree);
                    return unit;
                });

        /**
        * May only be called once.
        */
        public void Free()
        {
            #region logging
            LogInfo();
            LogInfo($"{nameof(FreeThis)}");
            LogInfo(child.Case switch {
                MemoryToFree _ => $"{nameof(child)} is an 'IMemoryNode'",
                _ => $"{nameof(child)} is 'Nothing'"
            });
            LogInfo($"Attempting to {nameof(Free)} object.");
            #endregion
            LogFree();
            // A node's own memory is released before its descendants; clearing the child link
            // afterwards leaves this node empty, so a later Add starts a new chain.
            FreeThis();
            child.Iter(x => x.Free());
            child = None;
        }
    }
}
