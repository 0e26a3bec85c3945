/*
 * Reset variants with implicit numbers: Hard 0, Soft 1, SoftFast 2.
 */
namespace Sig.DeviceAPI
{
    public enum ResetStrategy
    {
        Hard,
        Soft,
        SoftFast
    }
}
