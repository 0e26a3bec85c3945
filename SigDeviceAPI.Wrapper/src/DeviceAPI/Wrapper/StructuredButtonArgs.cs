/*
 * Holds one int button kind; converting to HGlobalToFree copies it into AllocHGlobal memory that
 * the new node frees.
 */
using Sig.Wrapper.Common;

namespace Sig.DeviceAPI.Wrapper
{
    public struct StructuredButtonArgs
    {
        private readonly int buttonKind;

        internal StructuredButtonArgs(int buttonKind)
        {
            this.buttonKind = buttonKind;
        }

        public static implicit operator HGlobalToFree(StructuredButtonArgs e) =>
            HGlobalToFree.Of(e.ToHGlobal());
    }
}
