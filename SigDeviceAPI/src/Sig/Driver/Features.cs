/*
 * Reports a version number for each device feature by looking up a FeatureId in an immutable
 * LanguageExt Map. Each property passes one fixed feature id to FindVersion. The parameterless
 * constructor starts with an empty map, and the other stores a map built by the caller.
 */
using LanguageExt;
using Sig.DeviceAPI;
using System;
using static Sig.DeviceCom.FeatureId;

namespace Sig.Driver
{
    internal partial class Features : IFeatures
    {
        /// <summary>
        /// The values are Option&lt;Int32&gt;, so a feature id can be present in the map without a
        /// version.
        /// </summary>
        private readonly Map<DeviceCom.FeatureId, Option<Int32>> featureVersions;

        public Int32 ColorDeviceSupport =>
            FindVersion(COLOR_DEVICE_SUPPORT);

        public Int32 PortraitModeSupport =>
            FindVersion(PORTRAIT_MODE_SUPPORT);

        public Int32 EmpenSupport =>
            FindVersion(EMPEN_SUPPORT);

        public Int32 EmpenUpdateSupport =>
            FindVersion(EMPEN_UPDATE_SUPPORT);

        public Int32 ConfigPromoscreenDelaySupport =>
            FindVersion(CONFIG_PROMOSCREEN_DELAY_SUPPORT);

        public Int32 SimpleDialogSupport =>
            FindVersion(SIMPLE_DIALOG_SUPPORT);

        public Int32 ContinuousScrollingSupport =>
            FindVersion(CONTINUOUS_SCROLLING_SUPPORT);

        public Int32 SOIFormatSupport =>
           FindVersion(SOI_FORMAT_SUPPORT);

        public Int32 VCOMSupport =>
           FindVersion(VCOM_SUPPORT);

        public Int32 TouchConfigSupport =>
            FindVersion(TOUCH_CONFIG_SUPPORT);
 
        public Int32 EnhancedCryptoIdSupport =>
            FindVersion(ENHANCED_CRYPTOID_SUPPORT);

        public Int32 OpenStateDetectionSupport =>
            FindVersion(OPEN_STATE_DETECTION_SUPPORT);

        public Int32 BrightnessChangeSupport =>
            FindVersion(BRIGHTNESS_CHANGE_SUPPORT);

        public Int32 InternalCLKSupport =>
            FindVersion(INTERNAL_CLK_SUPPORT);


        internal Features()
        {
            // No feature ids are present, so no lookup finds an entry.
            featureVersions = LanguageExt.Map<DeviceCom.FeatureId, Option<Int32>>.Empty;
        }

        internal Features(Map<DeviceCom.FeatureId, Option<Int32>> theMap)
        {
            featureVersions = theMap;
        }
    }
}
