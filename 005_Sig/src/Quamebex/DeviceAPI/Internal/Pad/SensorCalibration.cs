namespace Sig.DeviceAPI.Internal.Pad
{
    /// <summary>
    /// Static class with no members.
    /// </summary>
    internal static class SensorCalibration
    {
    }
}
