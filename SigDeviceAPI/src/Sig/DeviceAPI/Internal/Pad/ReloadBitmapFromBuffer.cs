/*
 * Provides a Start overload that reloads the named resource with the given memory size and passes
 * 0 for the three remaining arguments of the fuller Start.
 */
using LanguageExt;
using NLog;
using Sig.DeviceCom;
using static System.Net.IPAddress;
using static Sig.CustomExtensions.ByteArrayEx;
using static Sig.CustomExtensions.StructEx;

namespace Sig.DeviceAPI.Internal.Pad
{
static partial class ReloadBitmapFromBuffer
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static Error Start(Device devInfo, string ResourceName, uint memSize) => Start(devInfo, ResourceName, memSize, 0, 0, 0);
    }
}
