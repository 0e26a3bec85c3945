/*
 * Runs a delegate while holding the shared State.ComLock and returns its result.
 */
using System;



namespace Sig.Driver.Pad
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
