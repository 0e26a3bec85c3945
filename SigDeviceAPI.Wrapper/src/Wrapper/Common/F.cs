/*
 * Maps bool results to the 1/0 ints returned to unmanaged callers; when reading back, every
 * nonzero int means true.
 */
using static LanguageExt.Prelude;

namespace Sig.Wrapper.Common
{
    public static class F
    {
        public static int BoolToInt(bool x) => x ? 1 : 0;
        public static int ResultToInt(bool x) => BoolToInt(x);
        public static int ToInt(this bool x) => BoolToInt(x);
        public static int ToResult(this bool x) => ToInt(x);
        public static bool ToBool(this int x) => x != 0;
    }
}
