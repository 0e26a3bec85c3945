using System.IO;
using LanguageExt;

namespace Sig.DeviceCom;

/// <summary>
/// Reads one data item of the pad (keys, certificates, signed hash, crypto id infos): the pad
/// copies it into its transfer RAM (CopyDataToTransferRam), then it is read back in blocks
/// (ReadTransferRam).
/// </summary>
internal class WelrarenComBinaryReader
{
    readonly Device device;
    readonly bool isTRamAddressingSupported;
    readonly byte cryptoId;
    byte[] data = new byte[0];

    internal WelrarenComBinaryReader(Device device, bool isTRamAddressingSupported, byte cryptoId)
    {
        this.device = device;
        this.isTRamAddressingSupported = isTRamAddressingSupported;
        this.cryptoId = cryptoId;
    }

    internal static WelrarenComBinaryReader Of(Device device, bool isTRamAddressingSupported, byte cryptoId) =>
        new(device, isTRamAddressingSupported, cryptoId);

    /// <summary>
    /// Gives the number of bytes read, -1 when the pad refuses the item or a block.
    /// </summary>
    internal int ReadData(byte dataKind)
    {
        data = new byte[0];
        var length = HidCommander.SendAndWaitForCommandResponse(device,
                new CopyDataToTransferRam { Command = (byte)TPadCommand.CopyDataToTransferRam, DataId = dataKind, CryptoId = cryptoId })
            .Filter(r => r.CmdParam == RETVAL.SUCCESS)
            .Map(r => BitConverter.ToUInt32(r.PayLoad, 0));
        if (length.IsNone) return -1;

        var total = length.Map(l => (long)l).IfNone(0);
        var buffer = new MemoryStream();
        while (buffer.Length < total)
        {
            var offset = isTRamAddressingSupported ? (uint)buffer.Length : 0u;
            var block = HidCommander.Query<TPadCommandCopyToTransfer, TPadTransferBlock>(device,
                    new TPadCommandCopyToTransfer { Command = (byte)TPadCommand.ReadTransferRam, BytesProcessed = offset })
                .Filter(b => b.CmdParam == RETVAL.SUCCESS && 0 < b.CurrentLength && b.CurrentLength <= b.DataByteArray.Length);
            if (block.IsNone) return -1;

            block.Iter(b => buffer.Write(b.DataByteArray, 0, (int)Math.Min(b.CurrentLength, total - buffer.Length)));
        }

        data = buffer.ToArray();
        return data.Length;
    }

    internal byte[] ToArray() => data;
}
