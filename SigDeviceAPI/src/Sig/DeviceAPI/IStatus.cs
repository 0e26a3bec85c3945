/*
 * A snapshot of pad state. Most flags are exposed as raw bytes, the mode as DeviceMode and the
 * clock as a nullable DateTime. Only DisplayOrientation and Brightness have setters. ErrorFlags is
 * an int rather than a byte.
 */
using System;

namespace Sig.DeviceAPI
{
    public interface IStatus
    {
        byte PadLocked { get; }
        byte AdminKeySet { get; }
        byte PreDocHashSet { get; }
        byte FinalDocHashSet { get; }
        byte AesContextSet { get; }
        DeviceMode Mode { get; }
        DisplayOrientation DisplayOrientation { get; set; }
        byte RsaSignStatus { get; }
        byte BatteryState { get; }
        byte RotationButtonVisible { get; }
        byte Brightness { get; set; }
        byte OpenState { get; }
        byte UserScriptExecutionState { get; }
        byte ConfigurationState { get; }
        int ErrorFlags { get; }
        byte SwitchState { get; }
        byte CustomerLogoNumber { get; }
        byte ModeErrorStatus { get; }
        System.DateTime? ClockValue { get; }
    }

}
