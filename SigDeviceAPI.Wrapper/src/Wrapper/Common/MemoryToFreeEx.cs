/*
 * Walks the single-child chain of MemoryToFree nodes: Flatten lists a node then its descendants in
 * order, and FindAdressableNode returns the first addressable node whose pointer matches.
 */
using System;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    public static class MemoryToFreeEx
    {
        public static Seq<MemoryToFree> Flatten(this MemoryToFree m) =>
            m.child.Match(
                x => Seq1(m) + x.Flatten(),
                () => Seq1(m));

        public static Option<AddressableToFree> FindAdressableNode(this MemoryToFree m, IntPtr ptr) =>
            m.Flatten()
                .Filter(x => x is AddressableToFree a && a.GetPointer() == ptr)
                .Map(x => x as AddressableToFree)
                .HeadOrNone();
    }
}
