/*
 * Chooses one endpoint, endpoint zero, among the HID endpoints that share a device. On macOS, the
 * first path ending in "@0/AppleUserUSBHostHIDDevice" wins; on other platforms, or when no path
 * has that ending, the smallest path in sort order is taken. The HidDevice overload picks a path
 * this way and returns the first device with that path.
 */
using HidSharp;
using LanguageExt;
using System.Linq;
using System.Runtime.InteropServices;
using static LanguageExt.Prelude;
using static Sig.DeviceCom.DeviceEx;

namespace Sig.DeviceCom
{
internal static class EndpointZeroF
{
    /// <summary>
    /// Empty input gives None.
    /// </summary>
    static Option<string> SortedHead(this System.Collections.Generic.IEnumerable<string> x)
    {
        return x.OrderBy(identity).HeadOrNone();
    }

    static Option<string> EndpointZeroOsx(this System.Collections.Generic.IEnumerable<string> x)
    {
        // The first suffix match in input order is used unsorted; sorting applies only to the
        // fallback.
        return x
            .Where(a => a.EndsWith("@0/AppleUserUSBHostHIDDevice"))
            .HeadOrNone()
            .BiBind(Some, () => x.SortedHead());
    }

    internal static Option<string> EndpointZero
        (this System.Collections.Generic.IEnumerable<string> endpointPaths, bool isOsx)
    {
        return isOsx ? endpointPaths.EndpointZeroOsx() : endpointPaths.SortedHead();
    }

    internal static Option<HidDevice> EndpointZero(this System.Collections.Generic.IEnumerable<HidDevice> endPoints)
    {
        var endPointZeroPath = endPoints.Map(x => x.DevicePath).EndpointZero(RuntimeInformation.IsOSPlatform(OSPlatform.OSX));
        // When no path was chosen, no device matches, and the result is None.
        return endPoints.Where(x => endPointZeroPath == x.DevicePath).HeadOrNone();
    }
}
}
