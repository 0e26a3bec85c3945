/*
 * Reads the continuous-scroll status once under the device lock, waiting at most 500 ms, and
 * passes it to the handler. On a lock timeout or an error nothing is called.
 */
using System;
using Sig.DeviceCom.ContinuousScroll;
using Sig.DeviceAPI.Internal.Pad;
using static Sig.DeviceAPI.Internal.LockedCall;

namespace Sig.DeviceAPI.Internal;

using Sig.DeviceCom;

internal static class ContinuousScrollListener
{
    internal static void ListenForScroll(this Device device, Action<CSModeState> handleModeState)
    {
        var key = device.GetLock();

        Call(key, TimeSpan.FromMilliseconds(500), () => ContinuousScrollEx.GetContinuousScrollStatus(device))
            .IfSome(handleModeState);
    }
}
