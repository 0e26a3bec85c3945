/*
 * Converts x, y and type implicitly into an unmanaged copy owned by an HGlobalToFree.
 */
using Sig.Wrapper.Common;

namespace Sig.DeviceAPI.Wrapper
{
    public struct StructuredPenArgs
    {
        /// <summary>
        /// Field order fixes the unmanaged layout: x at offset 0, y at 4, type at 8.
        /// </summary>
        private readonly int x;
        private readonly int y;
        private readonly int type;

        internal StructuredPenArgs(int x, int y, int type)
        {
            this.x = x;
            this.y = y;
            this.type = type;
        }

        public static implicit operator HGlobalToFree(StructuredPenArgs e) =>
            HGlobalToFree.Of(e.ToHGlobal());
    }
}
