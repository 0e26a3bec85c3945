/*
 * Encodes a string as ASCII into a byte buffer of exactly size bytes, zero-padded or truncated.
 */
using System;
using System.Text;

namespace Sig.DeviceAPI.Internal.Helper;

internal static class StringHelper
{
    public static byte[] GetASCIIEncodBytes(string s, int size)
    {
        var bytes = Encoding.ASCII.GetBytes(s);
        Array.Resize(ref bytes, size); 
        return bytes;
    }
}
