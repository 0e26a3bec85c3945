using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom.Remote;
/// <summary>
/// None means the read failed and no data should be handled.
/// </summary>
internal delegate Option<byte[]> ReceiveRaw();
internal delegate bool Send(Request send);

internal static class ReceiveLoop
{
    /// <summary>
    /// Runs step again and again on a background task until the token is cancelled.
    /// </summary>
    internal static Task Of(Func<Unit> step, CancellationToken token) =>
        Task.Factory.StartNew(() =>
        {
            while (!token.IsCancellationRequested) step();
        }, token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

    /// <summary>
    /// Hands every chunk received on the socket to onReceive; a closed connection or socket error
    /// goes to onError, which decides whether to go on.
    /// </summary>
    internal static Task Of(System.Net.Sockets.Socket socket, Receive onReceive, CancellationToken token,
        Action<System.Net.Sockets.SocketException> onError) =>
        Of(() =>
        {
            try
            {
                var buffer = new byte[2048];
                var n = socket.Receive(buffer);
                if (n == 0) throw new System.Net.Sockets.SocketException((int)System.Net.Sockets.SocketError.ConnectionReset);
                var data = new byte[n];
                System.Array.Copy(buffer, data, n);
                return onReceive(data);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                onError(e);
                return unit;
            }
        }, token);
}
