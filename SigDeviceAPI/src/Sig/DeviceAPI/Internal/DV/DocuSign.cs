namespace Sig.DeviceAPI.Internal.DV;

internal static class DocuSign
{
    internal static class StopAtFirstPage
    {
        /// <summary>
        /// Whether capture in this mode ends after the first page. No mode does.
        /// </summary>
        internal static bool Is(SignMode mode) => false;
    }
}
