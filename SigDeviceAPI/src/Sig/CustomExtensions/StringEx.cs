/*
 * Converts strings to fixed-length, zero-terminated ASCII byte arrays and back, and parses
 * hexadecimal strings.
 */
using System;
using System.Text;

namespace Sig.CustomExtensions;

internal static class StringEx
{
    internal static byte[] ToAsciiMax20(this string text)
    {
        return ToAscii(text, 20);
    }

    internal static byte[] ToAscii(this string text, int count)
    {
        return ToNullTerminatedAscii(text, count);
    }

    private static byte[] ToNullTerminatedAscii(this string text, int count)
    {
        var octets = Encoding.ASCII.GetBytes(text);
        // Truncates or zero-pads to count bytes, then forces the last byte to 0. For example,
        // "ABC" with count 5 gives 41 42 43 00 00, and "ABCDEFG" with count 4 gives 41 42 43 00. A
        // count of 0 makes the index -1 and throws.
        Array.Resize(ref octets, count);
        octets[WithoutNull(count)] = 0;
        return octets;
    }

    internal static string TakeAsciiMax20(this string text)
    {
        // Uses count 19, so at most 18 characters survive. Trailing zero bytes become '\0'
        // characters in the string, so "Hi" comes back 19 characters long.
        return TakeAscii(text, WithoutNull(20));
    }

    internal static string TakeAscii(this string text, int count)
    {
        return Encoding.ASCII.GetString(ToAscii(text, count));
    }

    private static int WithoutNull(this int count)
    {
        return count - 1;
    }

    internal static byte[] HexStringToByteArray(this string HexString)
    {
        var length = HexString.Length;
        var bytes = new byte[length / 2];
        for (var _substring = 0; _substring < length; _substring += 2)
            bytes[_substring / 2] = Convert.ToByte(HexString.Substring(_substring, 2), 16);
        return bytes;
    }

    internal static string HexStringToString(this string HexString)
    {
        var stringBuilder = new StringBuilder();
        for (var substring = 0; substring < HexString.Length; substring += 2)
        {
            var _substring = HexString.Substring(substring, 2);
            // Each pair becomes one character with that code (0–255), so "4142" gives "AB".
            stringBuilder.Append(Convert.ToChar(Convert.ToUInt32(_substring, 16)));
        }
        return stringBuilder.ToString();
    }
}
