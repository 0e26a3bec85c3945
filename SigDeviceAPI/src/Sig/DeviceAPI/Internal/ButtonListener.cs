/*
 * Reads the pad's raw button value while holding the device lock, using SSP messaging when the
 * device reports support for it and the HID pad status otherwise.
 */
using System;
using NLog;
using Sig.DeviceCom;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

internal static class ButtonListener
{
    internal static Option<int> GetButtonState(PadMode mode, Device device, TimeSpan timeout)
    {
        var lockObj = device.GetLock();

        // A device that cannot say whether it supports SSP gets the pad-status path.
        var isSsp = device.IsSspMessagingSupported().IfNone(false);

        // Only the chosen query is built here; it runs inside LockedCall.Call, so a lock timeout
        // or a thrown exception yields None.
        return LockedCall.Call(lockObj, timeout, isSsp ? GetButtonStateWithSSP(mode, device) : GetButtonStateWithPadStatus(device));
    }

    private static Func<Option<int>> GetButtonStateWithSSP(PadMode mode, Device device)
    {
        return () =>
        {
            // Any of the three steps yielding None (no display component, no index for the mode,
            // no state) makes the whole result None.
            var buttonState =
                from componentIndex in device.ComponentIndex(TComponentType.CT_DISPLAY)
                from modeIndex in device.SignPadModeIndex(mode)
                from state in TWelrarenComSSPCommander.GetButtonStateByMode(device, componentIndex, modeIndex, mode)
                select state;

            return buttonState;
        };
    }

    private static Func<Option<int>> GetButtonStateWithPadStatus(Device device)
    {
        return () => HidCommander.GetPadStatus(device).Map(s => s.ButtonEvent);
    }
}
