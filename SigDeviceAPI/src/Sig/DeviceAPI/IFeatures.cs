/*
 * Capability queries for the connected pad. Each feature, such as simple dialog, continuous
 * scrolling, SOI format or brightness change, is a read-only int rather than a bool, so compare it
 * against the value the implementation reports.
 */
namespace Sig.DeviceAPI
{
    public interface IFeatures
    {
        int ColorDeviceSupport { get; }
        int PortraitModeSupport { get; }
        int EmpenSupport { get; }
        int EmpenUpdateSupport { get; }
        int ConfigPromoscreenDelaySupport { get; }
        int SimpleDialogSupport { get; }
        int ContinuousScrollingSupport { get; }
        int SOIFormatSupport { get; }
        int VCOMSupport { get; }
        int TouchConfigSupport { get; }
        int EnhancedCryptoIdSupport { get; }
        int OpenStateDetectionSupport { get; }
        int BrightnessChangeSupport { get; }
        int InternalCLKSupport { get; }
    }
}
