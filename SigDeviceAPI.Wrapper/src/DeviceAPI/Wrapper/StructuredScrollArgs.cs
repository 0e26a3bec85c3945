/*
 * Converts isPageNumber and number implicitly into an unmanaged copy owned by an HGlobalToFree.
 */
using Sig.Wrapper.Common;

namespace Sig.DeviceAPI.Wrapper
{
    public struct StructuredScrollArgs
    {
        /// <summary>
        /// Field order fixes the unmanaged layout: isPageNumber at offset 0, number at 4.
        /// </summary>
        private readonly int isPageNumber;
        private readonly int number;

        internal StructuredScrollArgs(int isPageNumber, int number)
        {
            this.isPageNumber = isPageNumber;
            this.number = number;
        }

        public static implicit operator HGlobalToFree(StructuredScrollArgs e) =>
            HGlobalToFree.Of(e.ToHGlobal());
    }
}
