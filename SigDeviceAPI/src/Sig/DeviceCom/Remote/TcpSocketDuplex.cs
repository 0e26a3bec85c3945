/*
 * Connects a TCP socket and wraps it as a Duplex: sends write straight to the socket, while a
 * background receive loop passes incoming chunks to the Duplex's Receive until Dispose cancels the
 * loop and closes the socket.
 */
using System.Net;
using System.Net.Sockets;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom.Remote;

internal class TcpSocketDuplex : Duplex, IDisposable
{
    private readonly Socket socket;

    private readonly CancellationTokenSource cts = new();

    private TcpSocketDuplex(Socket socket, Send send) : base(send)
    {
        this.socket = socket;

    }

    internal static Option<TcpSocketDuplex> Of() => Of(IPAddress.Loopback, 8888);

    /// <summary>
    /// Any connect or setup exception yields None instead of propagating to the caller.
    /// </summary>
    internal static Option<TcpSocketDuplex> Of(IPAddress address, int port) =>
          Try(() =>
          {
              Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
              socket.Connect(address, port);
              socket.NoDelay = true;

              // A send counts as successful when the socket accepts at least one byte.
              var d = new TcpSocketDuplex(socket, send: x => 0 < socket.Send((byte[])x));

              SocketReceiveLoop.Of(socket, d.Receive, d.cts.Token);

              return d;
          })
          .ToOption();


    public void Dispose()
    {
        this.cts.Cancel();
        this.socket.Dispose();
    }
}
