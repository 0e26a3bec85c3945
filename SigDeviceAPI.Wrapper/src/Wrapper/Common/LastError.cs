using System;

namespace Sig.Wrapper.Common
{
    /**
    * The odd circumstance of using this LastError is hopefully if the C# user
    * also implements a high-level C# (or .NET) API, this !should! be the error
    * code returned by that API. Otherwise these are very low-level codes which
    * might require more interpretation.
    */
    public static class LastError
    {
        /// <summary>
        /// One static shared by every thread and caller; each SetReturn overwrites it, so read it
        /// right after the failing call.
        /// </summary>
        private static int t;

        /**
        * The value set by the last call to 'SetReturn()' or '0'.
        */
        public static int Get() => LastError.t;

        /// <summary>
        /// The setters return functions; nothing is stored until the returned function is invoked.
        /// </summary>
        public static Func<int, int> SetReturn() => e => LastError.t = e;

        /** Sets and returns the value passed in parameter. */
        public static Func<int> SetReturn(int nextError) =>
            () => SetReturn()(nextError);

        /** Sets the passed-in value and returns the passed-in object. */
        public static Func<T> SetReturn<T>(int nextError, T t) =>
            () => (SetReturn()(nextError), t).Item2;

        /** Sets error and returns 0. */
        public static Func<IntPtr> SetReturnZero(int nextError) =>
            () => (SetReturn()(nextError), IntPtr.Zero).Item2;
    }
}
