/*
 * Recovers the managed object behind a GCHandle pointer, yielding None for a zero pointer, an
 * unallocated handle, a null target, or a type other than exactly T.
 */
using LanguageExt;
using System;
using System.Runtime.InteropServices;
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    public static class GCHandleMarshal
    {
        public static Option<T> GetInstance<T>(IntPtr handle) =>
            Some(handle)
                .Filter(x => x != IntPtr.Zero)
                .Map(x => GCHandle.FromIntPtr(x))
                .Filter(x => x.IsAllocated)
                .Bind(x => Optional(x.Target))
                .Filter(x => typeof(T) == x.GetType())
                .Map(x => (T)x);
    }
}
