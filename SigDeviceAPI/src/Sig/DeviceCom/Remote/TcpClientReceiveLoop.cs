using System.Net.Sockets;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom.Remote;

/// <summary>
/// The continuous data receive loop.
/// </summary>
internal static class TcpClientReceiveLoop
{
    /// <summary>
    /// Upper bound on bytes taken per read; a larger device message arrives split across several
    /// chunks.
    /// </summary>
    const int receiveBufferSize = 2048;

    /// <summary>
    /// Create a task that handles receiving bytes from a TCP connection, and notifies on data on a new task.
    /// </summary>
    internal static Task Of(TcpClient tcpClient, Receive onReceive, CancellationToken t)
    {
        var receive = Receive(tcpClient);
        
        // A failed read yields None and faults the loop, so the failure is reported instead of
        // the loop running on.
        return ReceiveLoop.Of(() => receive().Map(x => onReceive(x)).IfNone(ReceiveFailed), t);
    }

    static Unit ReceiveFailed() => throw new IOException("Receiving from the TCP connection failed.");

    internal static ReceiveRaw Receive(TcpClient s) => () => Try(() =>
    {
        var x = new byte[receiveBufferSize];
        int bytes = s.GetStream().Read(x, 0, x.Length);
        if (bytes == 0) throw new IOException("The TCP connection was closed by the remote end.");
        var data = new byte[bytes];
        // Copies only the bytes actually read, so the handler never sees stale buffer contents
        // past the read count.
        System.Array.Copy(x, 0, data, 0, bytes);
        return (data);
    }).ToOption();
}
