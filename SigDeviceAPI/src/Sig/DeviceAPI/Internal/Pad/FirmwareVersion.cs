/*
 * Decides from the firmware major version whether TRam addressing is supported: major version 6 or
 * higher gives true, and an unreadable version gives None.
 */
using NLog;
using Sig.DeviceCom;
using Sig.CustomExtensions;
using static Sig.DeviceCom.HidCommander;
using LanguageExt;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class FirmwareVersion
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static Option<bool> IsTRamAddressingSupported(this Device device) =>
            from x in device.GetFirmwareVersion()
            select 6 <= x.Major;
    }
}
