/*
 * Reads and writes unmanaged arrays of pointers, either bare or prefixed with a 32-bit count
 * followed by the pointer slots at offset 4. Writers allocate with AllocHGlobal and return None
 * for an empty input, which the OrZero variants turn into IntPtr.Zero.
 */
using LanguageExt;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    public static class PtrArrayMarshal
    {
        public static IEnumerable<IntPtr> GetPointers(IntPtr lengthPrefixed, int count)
        {
            foreach (var x in Enumerable.Range(0, count))
            {
                // Reading is lazy, so the array must stay allocated until the sequence is
                // enumerated; slot x sits at 4 + IntPtr.Size * x, e.g. 20 for x = 2 on 64-bit.
                yield return Marshal.ReadIntPtr(
                    IntPtr.Add(lengthPrefixed + 4, IntPtr.Size * x));
            }
        }

        public static IEnumerable<IntPtr> GetPointers(IntPtr lengthPrefixed)
        {
            // The count comes from the first four bytes, as written by ToLengthPrefixedHArray.
            var length = Marshal.ReadInt32(lengthPrefixed);
            return GetPointers(lengthPrefixed, length);
        }

        public static IntPtr ToArrayOrZero(IEnumerable<IntPtr> pointers) =>
            ToArray(pointers).IfNone(IntPtr.Zero);

        public static IntPtr ToLengthPrefixedArrayOrZero(IEnumerable<IntPtr> pointers) =>
            ToLengthPrefixedHArray(pointers).IfNone(IntPtr.Zero);
        
        /**
        * This method is a bit complicated (when viewed alone); you get back an
        * IntPtr because here we allocate the memory apart from the
        * SigHArray<IntPtr> struct.
        */
        public static Option<IntPtr> ToArray(IEnumerable<IntPtr> pointers) =>
            Some(pointers.ToArray()).Filter(x => x.Length != 0)
                .Map(xs => {
                    // No count is stored here, so the caller must pass the length separately.
                    var ptr = Marshal.AllocHGlobal(
                        IntPtr.Size * xs.Length);
                    
                    for (var i = 0; i < xs.Length; i++)
                    {
                        Marshal.WriteIntPtr(ptr, IntPtr.Size * i, xs[i]);
                    }
                    
                    return ptr;
                });

        public static Option<IntPtr> ToLengthPrefixedHArray(IEnumerable<IntPtr> pointers) =>
            Some(pointers.ToArray()).Filter(x => x.Length != 0)
                .Map(xs => {
                    var length = xs.Length;
                    // For three pointers on 64-bit this is 4 + 8 * 3 = 28 bytes.
                    var head = Marshal.AllocHGlobal(4 + IntPtr.Size * length);

                    Marshal.WriteInt32(head, length);
                    for (var i = 0; i < length; i++)
                    {
                        Marshal.WriteIntPtr(head, 4 + IntPtr.Size * i, xs[i]);
                    }

                    return head;
                });
    }
}
