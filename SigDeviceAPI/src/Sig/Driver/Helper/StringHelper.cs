using System;
using System.Text;

namespace Sig.Driver.Helper
{
    internal static class StringHelper
    {
        /// <summary>
        /// The result is always exactly size bytes. Longer text is cut, shorter text is
        /// zero-padded, and characters outside ASCII become '?'.
        /// </summary>
        public static byte[] GetASCIIEncodBytes(string s, int size)
        {
            var bytes = Encoding.ASCII.GetBytes(s);
            // Array.Resize never throws when first parameter is larger. Passing in null gets the job of just resizeing done.
            Array.Resize(ref bytes, size);
            return bytes;
        }
    }
}
