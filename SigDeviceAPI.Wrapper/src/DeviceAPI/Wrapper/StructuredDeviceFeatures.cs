/*
 * Flattens an IFeatures object into a sequential block of int fields, one per device feature, so
 * the values sit in a fixed native order. Reserved leads the layout and is always set to 0 by the
 * constructor.
 */
using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Wrapper;

[StructLayout(LayoutKind.Sequential)]
public struct StructuredDeviceFeatures
{
    public readonly int Reserved;

    public readonly int ColorDevice;
    public readonly int PortraitMode;
    public readonly int Empen;
    public readonly int EmpenUpdate;
    public readonly int ConfigPromoScreenDelay;
    public readonly int SimpleDialog;
    public readonly int ContinuousScrolling;
    public readonly int SOIFormat;
    public readonly int VCom;
    public readonly int TouchConfig;
    public readonly int EnhancedCryptoId;
    public readonly int OpenStateDetection;
    public readonly int BrightnessChange;
    public readonly int InternalCLK;

    /// <summary>
    /// The tuple pairs each field with its Support property by position, so a new feature needs a
    /// matching slot on both sides in the same place.
    /// </summary>
    internal StructuredDeviceFeatures(IFeatures f) =>
        (ColorDevice, PortraitMode, Empen, EmpenUpdate, ConfigPromoScreenDelay, SimpleDialog, ContinuousScrolling,
            SOIFormat, VCom, TouchConfig, EnhancedCryptoId, OpenStateDetection, BrightnessChange, InternalCLK, Reserved) =
        (f.ColorDeviceSupport, f.PortraitModeSupport, f.EmpenSupport, f.EmpenUpdateSupport, f.ConfigPromoscreenDelaySupport,
            f.SimpleDialogSupport, f.ContinuousScrollingSupport, f.SOIFormatSupport, f.VCOMSupport, f.TouchConfigSupport,
            f.EnhancedCryptoIdSupport, f.OpenStateDetectionSupport, f.BrightnessChangeSupport, f.InternalCLKSupport, 0);
}
