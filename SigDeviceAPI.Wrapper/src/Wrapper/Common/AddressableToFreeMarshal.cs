using LanguageExt;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common {
    using static F;
    public static class AddressableToFreeMarshal {

        /**
        * Converts the AddressableToFree 'n' objects to a single unmanaged array.
        * If there is at least one item in the enumerable, and it is able to
        * arrange the pointers of the addresables in one contiguous memory block,
        * it will return 'some' otherwise it will return 'none'.
        *
        * This returns some for only the summation of the following conditions
        * being met:
        *     - there is at least one object in the enumeration
        *     - all objects are pointers or a pointer can be obtained from them
        */
        public static Option<HGlobalToFree> ToHArray(this IEnumerable<AddressableToFree> addressables) =>
            AdressablesToHArray(addressables);

        /// <summary>
        /// A null element makes Sequence give none, and so does empty input. The block has no
        /// length prefix; e.g. three nodes give 3 × IntPtr.Size bytes. The result is not added to
        /// MemoryTree.
        /// </summary>
        public static Option<HGlobalToFree> AdressablesToHArray(IEnumerable<AddressableToFree> addressables) =>
            addressables
                .Select(x => Optional(x).Map(y => y.GetPointer()))
                .Sequence()
                .Map(x => x.ToArray())
                .Bind(xs => PtrArrayMarshal.ToArray(xs).Map(HGlobalToFree.Of));
    }
}
