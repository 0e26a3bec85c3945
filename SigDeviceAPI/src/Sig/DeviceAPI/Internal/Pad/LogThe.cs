using System;
using System.Diagnostics;
using NLog;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class LogThe
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        
        internal static void TransferSpeed(Stopwatch watch, uint memoryLength, string ResourceName)
        {
            watch.Stop();
            // Bytes per millisecond times 1000 / 1024 gives KiB/s. If the transfer took under 1 ms,
            // this divides by zero and gives infinity or NaN.
            var kb = memoryLength * 1000.0;
            var speed = kb / (1024 * watch.ElapsedMilliseconds);
            
            logger.Debug("Uploaded file buffer {info}, speed = {speed}kiB/s.", new { x = ResourceName }, Math.Round(speed, 2));
        }
    }
}
