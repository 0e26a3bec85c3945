using LanguageExt;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal;

internal static class SspSupport {
    /// <summary>
    /// If you're not interested in the exact gen values, use this
    /// </summary>
    internal static LanguageExt.Option<bool> IsSspMessagingSupported(Sig.DeviceCom.Pad device) {
        // Both the firmware version and the generation must be known, otherwise the result is
        // None; support requires major version 5 or higher and generation 12 or 13.
        return device.FirmwareVersion().Map(x => x.Major >= 5).SelectMany(firmwareIsFiveOrHigher => device.Generation(),
            (firmwareIsFiveOrHigher, gen) => firmwareIsFiveOrHigher && (gen == 12 || gen == 13));
    }
}
