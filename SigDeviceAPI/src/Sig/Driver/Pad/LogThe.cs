/*
 * Logs the transfer speed of a file buffer at debug level.
 */
using System.Diagnostics;
using NLog;

namespace Sig.Driver.Pad
{
    static class LogThe
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stops the watch and converts to KiB/s; for example, 2,048,000 bytes in 1000 ms gives
        /// 2,048,000 × 1000 / (1024 × 1000) = 2000. The division is done in double, so zero elapsed
        /// milliseconds gives infinity rather than an exception.
        /// </summary>
        internal static void TransferSpeed(Stopwatch watch, uint memoryLength, string ResourceName)
        {
            watch.Stop();
            double loadInKb = memoryLength * 1000D / (1024 * watch.ElapsedMilliseconds);
            logger.Debug("Uploaded file buffer {info}, speed = {speed}kiB/s.", new { ResourceName },
                        System.Math.Round(loadInKb, 2));
        }
    }
}
