/*
 * Read-only group of status, feature flags, hardware data and configuration values, returned by
 * IDriver.DeviceProperties.
 */
namespace Sig.DeviceAPI
{
    public interface IDeviceProperties
    {
        IStatus Status { get; }
        IFeatures Features { get; }
        IHardware Hardware { get; }
        IConfigVariable ConfigVar { get; }
        int PadOpenState { get; }
        string CryptoIDInfo { get; }
    }
}
