/*
 * Defines the feature-query request and reply layouts and the ids of the pad features that can be
 * queried. FeatureQuery marshals to 4 bytes, with the ushort FeatureId at offset 2;
 * FeatureResponse is 7 bytes, with FeatureId at offset 3 and Version at 5.
 */
namespace Sig.DeviceCom;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Implicit values run from RESERVED 0 to DOC_SIGN_SUPPORT 16, and inserting a member shifts every
/// later id; FeatureResponse.FeatureId is a plain UInt16, so comparing it to these values needs a
/// cast.
/// </summary>
internal enum FeatureId : ushort
{
    RESERVED,
    COLOR_DEVICE_SUPPORT,
    PORTRAIT_MODE_SUPPORT,
    EMPEN_SUPPORT,
    EMPEN_UPDATE_SUPPORT,
    CONFIG_PROMOSCREEN_DELAY_SUPPORT,
    SIMPLE_DIALOG_SUPPORT,
    CONTINUOUS_SCROLLING_SUPPORT,
    SOI_FORMAT_SUPPORT,
    VCOM_SUPPORT,
    TOUCH_CONFIG_SUPPORT,
    ENHANCED_CRYPTOID_SUPPORT,
    OPEN_STATE_DETECTION_SUPPORT,
    BRIGHTNESS_CHANGE_SUPPORT,
    INTERNAL_CLK_SUPPORT,
    DOC_VIEW_SUPPORT,
    DOC_SIGN_SUPPORT,
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct FeatureQuery
{
    internal byte Extra;
    internal byte Command;
    internal FeatureId FeatureId;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct FeatureResponse
{
    internal byte Extra;
    internal byte Command;
    internal byte CmdParam;
    internal UInt16 FeatureId;
    internal UInt16 Version;
}
