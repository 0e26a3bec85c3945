/*
 * Holds one process-wide static flag, which stays false until some code assigns it.
 */
namespace Sig.DeviceAPI.Internal.License;

internal static class SkipDriverCertCheck
{
    internal static Boolean Skip;
}
