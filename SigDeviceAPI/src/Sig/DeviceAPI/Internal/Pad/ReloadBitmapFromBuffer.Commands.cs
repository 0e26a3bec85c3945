using Sig.CustomExtensions;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class ReloadBitmapFromBuffer
    {
        /// <summary>
        /// Stores the transfer RAM as the named resource (tile, page and highest tile for
        /// continuous scroll tiles, else 0).
        /// </summary>
        internal static Error Start(Device device, string resourceName, uint memSize, ushort tile, ushort page, ushort maxTile) =>
            HidCommander.SendAndGetError(device, new TPadCommandReloadFromBuffer
            {
                Command = (byte)TPadCommand.ReloadFromBuffer, MemSize = memSize, ResourceName = resourceName.ToAsciiMax20(),
                UseRam = 1, cmdParam1 = tile, cmdParam2 = page, cmdParam3 = maxTile
            });
    }
}
