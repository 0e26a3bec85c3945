using LanguageExt;
using static Sig.Wrapper.Common.StringMarshal;
using static LanguageExt.Prelude;
using System;
using System.Runtime.InteropServices;

namespace Sig.Wrapper.Common
{
    /**
    * Represents a string which has to be marshalled from a managed to unmanaged
    * context. Will be freed by the MemoryTree.
    */
    public class StringToFree : AddressableToFree
    {
        private StringToFree(IntPtr text) : base(text)
        {
        }

        /// <summary>
        /// The pointer must be a BSTR, since this node releases it with FreeBSTR.
        /// </summary>
        public static Option<StringToFree> Of(IntPtr text) =>
            Optional(text)
                .Map(x => new StringToFree(x));

        /// <summary>
        /// None only for a null string; the BSTR then belongs to the node.
        /// </summary>
        public static Option<StringToFree> Of(string text) =>
            ToUnmanagedString(text).Map(x => new StringToFree(x));

        private protected override void FreeThis() => Marshal.FreeBSTR(toFree);
    }
}
