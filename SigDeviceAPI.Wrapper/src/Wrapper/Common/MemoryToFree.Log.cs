/*
 * Logs info lines as "TypeName: message", where TypeName is the runtime subclass, through one
 * shared static logger.
 */
using NLog;

namespace Sig.Wrapper.Common
{
    public abstract partial class MemoryToFree
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private protected void LogInfo(object? message = null) =>
            logger.Info("{0}: {1}", GetType().Name, message);
    }
}
