/*
 * Owns a bitmap handle in the memory tree and deletes it when freed, choosing InvokeGDIOnWin on
 * Win32NT platforms and InvokeGDIOnUnix elsewhere.
 */
using LanguageExt;
using System;
using static Sig.Wrapper.Common.F;
using static LanguageExt.Prelude;
using System.Drawing;
using Sig.Wrapper.Common;

namespace Sig.Wrapper.Common
{
    public sealed class HBitmapToFree : AddressableToFree
    {
        private HBitmapToFree(IntPtr pointer) : base(pointer)
        {
        }

        public static HBitmapToFree Of(IntPtr pointer) =>
            new(pointer);
        /// <summary>
        /// Runs when MemoryToFree.Free reaches this node, before any child node is freed.
        /// </summary>
        private protected override void FreeThis()
        {
            // A zero handle is skipped; otherwise GDI deletes the handle.
            Some(toFree)
                .Filter(ptr => ptr != IntPtr.Zero)
                .Iter(bitmap => _ = Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? InvokeGDIOnWin.DeleteObject(bitmap)
                    : InvokeGDIOnUnix.DeleteObject(bitmap));
        }
    }
}
