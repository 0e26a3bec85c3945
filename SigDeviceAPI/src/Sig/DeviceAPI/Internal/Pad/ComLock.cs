/*
 * Runs a function while holding the shared State.ComLock and returns its result.
 */
using System;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static class ComLock
    {
        internal static R Lock<R>(Func<R> func)
        {
            lock (State.ComLock)
            {
                return func();
            }
        }
    }
}
