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
            // memoryLength is multiplied by 1024 and then divided by 1000 times the elapsed
            // milliseconds. If the transfer took under 1 ms, this divides by zero and gives
            // infinity or NaN.
            var kb = memoryLength * 1024.0;
            var speed = kb / (1000 * watch.ElapsedMilliseconds);
            
            logger.Debug("Uploaded file buffer {info}, speed = {speed}kiB/s.", new { x = ResourceName }, Math.Round(speed, 2));
        }
    }
}
