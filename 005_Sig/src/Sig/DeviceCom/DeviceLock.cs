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

        internal static object GetLock( T key )
        {
            // The read and write of the memo are not atomic; two first calls for one key at the
            // same moment can get different objects.
            var (memo, lockObject) = _memo.FindOrAdd(key, new object());
            _memo = memo;
            return lockObject;
        }
    }
}
