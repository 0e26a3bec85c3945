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

        // Read exceptions become None and are skipped, so one failed receive does not end the
        // loop.
        return ReceiveLoop.Of(() => receive().Map(x => onReceive(x)).IfNone(unit), t);
    }

    internal static ReceiveRaw Receive(Socket s) => () => Try(() =>
    {
        var x = new byte[receiveBufferSize];
        int bytes = s.Receive(x);
        var data = new byte[bytes];
        // A zero-byte receive gives an empty array that is still passed on.
        System.Array.Copy(x, 0, data, 0, bytes);
        return (data);
    }).ToOption();
}
