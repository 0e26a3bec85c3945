using System.Net.Sockets;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom.Remote;

internal static class SocketReceiveLoop
{
    /// <summary>
    /// Each Receive call returns at most this many bytes; longer messages come in pieces.
    /// </summary>
    const int receiveBufferSize = 2048;

    /// <summary>
    /// Create a task that handles receiving bytes from a socket, and notifies on data on a new task.
    /// </summary>
    internal static Task Of(Socket socket, Receive onReceive, CancellationToken t)
    {
        var receive = Receive(socket);

        // Read exceptions become None, and None ends the loop with an exception so the caller
        // learns the link failed.
        return ReceiveLoop.Of(() => receive().Map(x => onReceive(x)).IfNone(() => throw new SocketException((int)SocketError.ConnectionReset)), t);
    }

    internal static ReceiveRaw Receive(Socket s) => () => Try(() =>
    {
        var x = new byte[receiveBufferSize];
        int bytes = s.Receive(x);
        // A zero-byte receive means the remote side closed the connection.
        if (bytes == 0) throw new SocketException((int)SocketError.ConnectionReset);
        var data = new byte[bytes];
        System.Array.Copy(x, 0, data, 0, bytes);
        return (data);
    }).ToOption();
}
