/*
 * Payload-free head of the memory chain; freeing it frees only its descendants, and because Free
 * clears its child it can take new nodes afterwards.
 */
namespace Sig.Wrapper.Common
{
    public sealed class MemoryTreeRoot : MemoryToFree
    {
        public MemoryTreeRoot()
        {
        }

        private protected override void FreeThis()
        {
        }

        private protected override void LogFree() => LogInfo("");
    }
}
