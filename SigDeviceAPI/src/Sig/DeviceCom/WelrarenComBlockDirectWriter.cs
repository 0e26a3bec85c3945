using System.IO;

namespace Sig.DeviceCom;

/// <summary>
/// Turns a stream into the direct-write blocks of one transfer-RAM upload
/// (DirectWriteToBufferBlocks), to be sent with WriteFileBuffer.
/// </summary>
internal class WelrarenComBlockDirectWriter
{
    readonly MemoryStream stream;

    internal WelrarenComBlockDirectWriter(MemoryStream stream) => this.stream = stream;

    internal byte[] GetOneTransferRAMBlock() =>
        Sig.DeviceAPI.Internal.DirectWriteToBufferBlocks.ToTransferBlocks(stream).ToArray();
}
