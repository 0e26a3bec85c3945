/*
 * Waits in the background for a caller-supplied timeout condition, then reports the end of
 * signing. The loop checks the predicate and token every 100 ms. On exit the callback runs only if
 * the token was not cancelled and the predicate, evaluated again, is true.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using static NLog.LogManager;

namespace Sig.DeviceAPI.Internal
{
    internal static class SignFinishedTask
    {
        private static readonly Logger logger = GetCurrentClassLogger();

        internal static Task StartSignFinishedTask(CancellationToken token, Action onSignFinished, Func<bool> isTimeoutReached)
        {
            return Task.Factory.StartNew(async (_) =>
            {
                logger.Debug("Sign finished task started.");
                while ((!isTimeoutReached.Invoke()) && !token.IsCancellationRequested)
                {
                    await Task.Delay(100);
                }

                if (token.IsCancellationRequested)
                {
                    logger.Debug("SignFinished task was cancelled.");
                }
                else if (isTimeoutReached.Invoke())
                {
                    onSignFinished.Invoke();
                }
            }, token, TaskCreationOptions.LongRunning);
        }
    }
}
