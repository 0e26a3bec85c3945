/*
 * Wraps device calls in a lock on the device's lock object, with a bounded wait.
 */
using System;
using System.Threading;
using NLog;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

internal static class LockedCall
{
    internal static readonly  Logger logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Returns None without running f if the lock is not acquired within the timeout. Exceptions
    /// from f are logged and also become None. The lock is released only on the path where it was
    /// taken.
    /// </summary>
    internal static Option<T> Call<T>(object comLock, TimeSpan timeout, Func<Option<T>> f)
    {
        if (Monitor.TryEnter(comLock, timeout) == false)
        {
            logger.Trace("Could not enter.");
            return None;
        }

        try
        {
            return f();
        }
        catch (Exception e)
        {
            logger.Error(e);
            return None;
        }
        finally
        {
            Monitor.Exit(comLock);
        }
    }
    
    /// <summary>
    /// Waits indefinitely for the lock and lets exceptions from func propagate, unlike the timed
    /// overload.
    /// </summary>
    internal static R Call<R>(this object obj, Func<R> func)
    {
        lock (obj)
            return func();
    
    }
}
