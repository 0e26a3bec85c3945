using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class Memory
    {
        /// <summary>
        /// Allocates the transfer RAM (0 frees it); OUT_OF_MEMORY when the size does not fit.
        /// </summary>
        internal static Error Allocate(this Device device, uint size) =>
            HidCommander.SendAndGetError(device, new TPadCommandCopyToRAMTransfer { Command = (byte)TPadCommand.AllocateTransferRam, BytesProcessed = size });
    }
}
