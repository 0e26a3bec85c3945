/*
 * Copies an IStatus snapshot into a sequential block of int fields, turning the mode and display
 * orientation enums into their integer values. IsValid leads the layout as a flag the constructor
 * derives from PadLocked.
 */
using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Wrapper;

[StructLayout(LayoutKind.Sequential)]
public struct StructuredDeviceState
{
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

    /// <summary>
    /// IStatus has no button event: it stays 0. IsValid tells whether the state was read (IStatus
    /// gives 0xFF for a field it could not read).
    /// </summary>
    internal StructuredDeviceState(IStatus s)
    {
        Mode = (int)s.Mode;
        // Only PadLocked is checked: PadLocked = 0xFF gives IsValid = 0 even though the other
        // fields are still copied, so an unread 0xFF field arrives as 255.
        IsValid = s.PadLocked != byte.MaxValue ? 1 : 0;
        (PadLocked, AdminKeySet, PreDocHashSet, FinalDocHashSet, AesContextSet) = (s.PadLocked, s.AdminKeySet, s.PreDocHashSet, s.FinalDocHashSet, s.AesContextSet);
        (Rotated, RsaSignStatus, ButtonEvent, BatteryState, RotationButtonVisible) = ((int)s.DisplayOrientation, s.RsaSignStatus, 0, s.BatteryState, s.RotationButtonVisible);
        (Brightness, OpenState, UserScriptExecutionState, ConfigurationState, ErrorFlags) = (s.Brightness, s.OpenState, s.UserScriptExecutionState, s.ConfigurationState, s.ErrorFlags);
    }
}
