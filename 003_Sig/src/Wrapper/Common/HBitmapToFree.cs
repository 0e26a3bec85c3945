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
        private protected override void FreeThis()
        {
            // A zero handle is skipped; otherwise the handle is wrapped in a Bitmap, which is then
            // disposed.
            Some(toFree)
                .Filter(ptr => ptr != IntPtr.Zero)
                .Map(bitmap => Bitmap.FromHbitmap(bitmap))
                .Iter(bitmap => bitmap.Dispose());
        }
    }
}
