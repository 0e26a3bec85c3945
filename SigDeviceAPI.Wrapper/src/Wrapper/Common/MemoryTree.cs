using System;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;
using static Sig.Wrapper.Common.Wait;
using LanguageExt;
using System.Runtime.InteropServices;

namespace Sig.Wrapper.Common
{
    public static class MemoryTree
    {
        /// <summary>
        /// The root is never freed itself, so the tree stays usable after Free() and later
        /// additions still attach to it.
        /// </summary>
        private static readonly MemoryTreeRoot root = new();

        /**
        * Frees the entire tree. This will leave in place the root node so that
        * you may continue to manage memory to free with calls to
        * 'MemoryTree.Add'.
        */
        public static void Free()
        {
            // The root has no payload, so this releases every node below it and clears the root's
            // child link.
            MemoryTree.root.Free();
        }

        /**
        * Explicitly frees part of the MemoryTree. If the passed-in pointer does
        * not exist in this tree, the entire tree is freed.
        */
        public static void Free(IntPtr ptr) =>
            MemoryTree.FindAdressableNode(ptr)
                .Match(x => {
                    // Unlinked first, so that a later Free() does not release the node again.
                    MemoryTree.root.Flatten().Filter(p => p.child.Exists(c => c == x)).Iter(p => p.child = None);
                    x.Free();
                }, MemoryTree.root.Free);

        /**
        * This method returns the first MemoryToFree node to claim the passed in
        * pointer as one of its in the though the child-child hierarchy all the
        * way down to the leaves.
        */
        public static Option<AddressableToFree> FindAdressableNode(IntPtr ptr) =>
            MemoryTree.root.FindAdressableNode(ptr);

        /**
        * Adds the passed-in leaf pointer to the tree to be freed at any
        * suitable time.
        */
        public static Unit Add(MemoryToFree m) =>
            MemoryTree.root.Add(m);

        /// <summary>
        /// Registers the object only if it is not already tracked by reference, so it is disposed
        /// once however often it is passed in.
        /// </summary>
        public static Unit MayAdd(IDisposable disposable) =>
            HasDisposable(disposable)
                ? unit
                : Add(DisposableToFree.Of(disposable));

        /// <summary>
        /// Scans the whole chain, so each call costs time linear in the number of nodes.
        /// </summary>
        public static bool HasDisposable(IDisposable disposable) =>
            !MemoryTree.root.Flatten()
                .Filter(x => x is DisposableToFree d && d.Has(disposable))
                .IsEmpty;

        /// <summary>
        /// Handles are rebuilt from each node's pointer and listed in chain order.
        /// </summary>
        public static Seq<GCHandle> GetGCHandles() =>
            MemoryTree.root.Flatten()
                .Filter(x => x is GCHandleToFree)
                .Map(x => (x as GCHandleToFree).GetHandle());
    }
}
