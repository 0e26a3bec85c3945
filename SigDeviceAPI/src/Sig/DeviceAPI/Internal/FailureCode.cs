/*
 * Sentinel values returned in place of failed reads; Int has type byte and equals Byte, 255.
 */
namespace Sig.DeviceAPI.Internal;

internal class FailureCode
{
    public static double Double => double.MinValue;
    internal static byte Byte => 0xFF;
    internal static byte Int => Byte;
    internal static string String => "Error";
    internal static DeviceMode DeviceMode => DeviceMode.Unknown;
}
