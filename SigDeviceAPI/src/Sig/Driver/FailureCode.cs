/*
 * Sentinel values returned in place of real results when a call fails. Int reuses Byte, so an
 * integer failure reads as 255.
 */
using Sig.DeviceAPI;

namespace Sig.Driver
{
    internal class FailureCode
    {
        public static double Double => double.MinValue;

        internal static byte Byte => 0xFF;

        internal static byte Int => FailureCode.Byte;

        internal static string String => "Error";

        internal static DeviceMode DeviceMode => DeviceMode.Unknown;
    }
}
