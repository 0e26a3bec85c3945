/*
 * Exposes a demo-stamp flag and reads the driver certificate file as bytes. A missing path or a
 * failed read becomes an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using LanguageExt;

namespace Sig.DeviceAPI.Helper;

using NLog;

public static class DriverInfo
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// This is internal and mutable, so code in the assembly can change what MayDemoStamp reports.
    /// </summary>
    internal static bool _mayDemoStamp = true;

    public static bool MayDemoStamp()
    {
        return _mayDemoStamp;
    }
    
    public static IEnumerable<byte> GetDriverCert() =>
        ReadAllBytes(Internal.State.driverCertPath);

    internal static IEnumerable<byte> ReadAllBytes(Option<string> path)
    {
        Try<byte[]> TryReadAllBytes(string path) => new Try<byte[]>(() => System.IO.File.ReadAllBytes(path));
        // Try captures exceptions from File.ReadAllBytes. Failures are logged and yield NoBytes
        // instead of propagating.
        return path.Map(TryReadAllBytes).Map(read => read.Match(
            octets => octets.AsEnumerable(),
            e => {logger.Error(e); return NoBytes();}
        )).IfNone(NoBytes());
    }

    internal static Try<byte[]> TryReadFile(string path)
    {
        return new Try<byte[]>(() => System.IO.File.ReadAllBytes(path));
    }

    internal static IEnumerable<byte> NoBytes()
    {
        return new List<byte>();
    }
}
