/*
 * Pad rotation with implicit numbers in declaration order: DEG_0 is 0, DEG_180 is 1, DEG_90 is 2,
 * DEG_270 is 3 and DEG_UNKNOWN is 4, so the numbers don't follow angle order.
 */
namespace Sig.DeviceAPI
{
    public enum DisplayOrientation
    {
        DEG_0, DEG_180, DEG_90, DEG_270, DEG_UNKNOWN
    }
}
