/*
 * Answers feature-version queries from a map of FeatureId to optional version handed in at
 * construction, with each support property looking up its id through FindVersion. Neither the map
 * nor the field ever changes, so an instance is a snapshot, and DeviceProperties.Features builds a
 * new one from the device on each access.
 */
using LanguageExt;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

internal partial class Features : IFeatures
{
    private readonly Map<FeatureId, Option<int>> featureVersions;

    public int ColorDeviceSupport => this.FindVersion(FeatureId.COLOR_DEVICE_SUPPORT);

    public int PortraitModeSupport => this.FindVersion(FeatureId.PORTRAIT_MODE_SUPPORT);

    public int EmpenSupport => this.FindVersion(FeatureId.EMPEN_SUPPORT);

    public int EmpenUpdateSupport => this.FindVersion(FeatureId.EMPEN_UPDATE_SUPPORT);

    public int ConfigPromoscreenDelaySupport => this.FindVersion(FeatureId.CONFIG_PROMOSCREEN_DELAY_SUPPORT);

    public int SimpleDialogSupport => this.FindVersion(FeatureId.SIMPLE_DIALOG_SUPPORT);

    public int ContinuousScrollingSupport => this.FindVersion(FeatureId.CONTINUOUS_SCROLLING_SUPPORT);

    public int SOIFormatSupport => this.FindVersion(FeatureId.SOI_FORMAT_SUPPORT);

    public int VCOMSupport => this.FindVersion(FeatureId.VCOM_SUPPORT);

    public int TouchConfigSupport => this.FindVersion(FeatureId.TOUCH_CONFIG_SUPPORT);

    public int EnhancedCryptoIdSupport => this.FindVersion(FeatureId.ENHANCED_CRYPTOID_SUPPORT);

    public int OpenStateDetectionSupport => this.FindVersion(FeatureId.OPEN_STATE_DETECTION_SUPPORT);

    public int BrightnessChangeSupport => this.FindVersion(FeatureId.BRIGHTNESS_CHANGE_SUPPORT);

    public int InternalCLKSupport => this.FindVersion(FeatureId.INTERNAL_CLK_SUPPORT);

    /// <summary>
    /// Derived rather than looked up: DocView and DocSign are both 1 only when ColorDeviceSupport
    /// is exactly 1, so a version of 2 gives 0.
    /// </summary>
    public int DocViewSupport => this.ColorDeviceSupport == 1 ? 1 : 0;

    public int DocSignSupport => this.ColorDeviceSupport == 1 ? 1 : 0;

    /// <summary>
    /// With an empty map, every lookup misses.
    /// </summary>
    internal Features() => this.featureVersions = LanguageExt.Map<FeatureId, Option<int>>.Empty;

    internal Features(Map<FeatureId, Option<int>> theMap) => this.featureVersions = theMap;
}
