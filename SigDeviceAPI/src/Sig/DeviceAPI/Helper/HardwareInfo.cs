/*
 * Looks up device hardware, either by matching a device description or through a replaceable
 * delegate, and returns null when nothing is found.
 */
using System;
using LanguageExt;

using Sig.DeviceCom;

using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Helper;

public static class HardwareInfo
{
    public static Hardware Retrieve(string deviceDescriptor, Driver drfinder)
    {
        // Devices with no description never match.
        var devices = drfinder.finder.Find()
            .Filter(d => d.Description().Map(x => deviceDescriptor == x).IfNone(false));

        // If several devices match, the last one wins.
        return devices.Map(d => Hardware.Of(d)).LastOrNone().IfNoneUnsafe(() => null);
    }

    public static Hardware Retrieve()
    {
        return getLastHardware().IfNoneUnsafe(() => null);
    }

    /// <summary>
    /// By default this yields None, so Retrieve() returns null until the delegate is replaced.
    /// </summary>
    internal static Func<Option<Hardware>> getLastHardware =
        () => None;
}
