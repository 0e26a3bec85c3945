using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Wrapper;

[StructLayout(LayoutKind.Sequential)]
public struct StructuredDeviceState
{
    /// <summary>
    /// Field order and the int width mirror the native layout; reordering or retyping any field
    /// shifts every later field when marshalled.
    /// </summary>
    public readonly int IsValid;

    public readonly int PadLocked;
    public readonly int AdminKeySet;
    public readonly int PreDocHashSet;
    public readonly int FinalDocHashSet;
    public readonly int AesContextSet;

    public readonly int Mode;
    public readonly int Rotated;
    public readonly int RsaSignStatus;
    public readonly int ButtonEvent;
    public readonly int BatteryState;
    public readonly int RotationButtonVisible;
    public readonly int Brightness;
    public readonly int OpenState;
    public readonly int UserScriptExecutionState;
    public readonly int ConfigurationState;
    public readonly int ErrorFlags;
}
