using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Sig.DeviceCom;
using Sig.Stubs;

namespace Sig.Tests.Driver
{
    /// <summary>
    /// PadHost on a free port with a simulated pad, and a driver joined to it the way a program
    /// without config.ini does (FromCommunicationType with TCPIP); Dispose ends both.
    /// </summary>
    public sealed class PadHostFixture : IDisposable
    {
        public readonly PadHost Host;
        public readonly Sig.DeviceAPI.Driver Driver;
        public readonly int Port;

        public PadHostFixture(string product = "grey", string? pointsFile = null, string? adminKey = null)
        {
            var port = Port = FreePort();
            Host = PadHost.Start(port, product, pointsFile, adminKey: adminKey);
            Driver = Sig.DeviceAPI.Driver.FromCommunicationType(CommunicationType.TCPIP, "127.0.0.1", port.ToString());
        }

        /// <summary>
        /// A port on 127.0.0.1 that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// The name EnumerateDevices gives the simulated pad.
        /// </summary>
        public string PadName()
        {
            Driver.EnumerateDevices(out var names, out _);
            return names.Single();
        }

        /// <summary>
        /// A points file (touch coordinates) with one stroke per array.
        /// </summary>
        public static string PointsFile(params (int x, int y, int pressure)[][] strokes)
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, strokes.SelectMany(s => s.Select(p => $"{p.x} {p.y} {p.pressure}").Append("")));
            return path;
        }

        /// <summary>
        /// Points every 20 touch units from one end to the other.
        /// </summary>
        public static (int, int, int)[] Stroke((int x, int y) from, (int x, int y) to, int pressure = 100) =>
            Enumerable.Range(0, 51).Select(i => (from.x + (to.x - from.x) * i / 50, from.y + (to.y - from.y) * i / 50, pressure)).ToArray();

        public void Dispose()
        {
            Driver?.Dispose();
            Host.Dispose();
        }
    }
}
