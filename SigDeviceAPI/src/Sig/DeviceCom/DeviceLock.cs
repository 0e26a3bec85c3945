using LanguageExt;
using static LanguageExt.Prelude;


namespace Sig.DeviceCom
{
    /// <summary>
    /// Hands out one lock object per key, so callers that use the same key serialize on the same
    /// object.
    /// </summary>
    internal static class DeviceLock<T> 
    {
        static Map<T, object> _memo = Map<T, object>();
        static readonly object _memoSync = new object();

        internal static object GetLock( T key )
        {
            // The read and write of the memo happen under one lock, so calls for one key at the
            // same moment get the same object.
            lock (_memoSync)
            {
                var (memo, lockObject) = _memo.FindOrAdd(key, new object());
                _memo = memo;
                return lockObject;
            }
        }
    }
}
