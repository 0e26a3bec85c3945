using HidSharp;
using LanguageExt;
using Sig.DeviceAPI.Internal;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom;

/// <summary>
/// USB transport over HidSharp. A LocalPad is only its vendor id, product id and serial number,
/// so its HID interfaces are looked up again for each use; reports go through endpoint zero
/// (EndpointZeroF). Input reports are handed on as HidSharp reads them: byte 0 is the report id
/// (0), byte 1 the report kind (2 or 3).
/// </summary>
internal static class HidSharpWrapper
{
    static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
    static readonly object gate = new();

    /// <summary>
    /// Streams kept open by OpenStreamToDispose, by pad; reports use them instead of opening anew.
    /// </summary>
    static Map<string, HidStream> openStreams;
    static Map<string, EventHandler<DeviceListChangedEventArgs>> disconnects;

    static Seq<HidDevice> HidDevices()
    {
        try
        {
            return DeviceList.Local.GetHidDevices().ToSeq().Strict();
        }
        catch (Exception e)
        {
            logger.Error(e, "HID devices cannot be listed.");
            return Seq<HidDevice>();
        }
    }

    static Option<string> Serial(HidDevice d) =>
        Try(() => d.GetSerialNumber()).ToOption().Filter(s => !string.IsNullOrEmpty(s));

    static bool IsKnownVendor(int vendorId) => Enum.IsDefined(typeof(VendorId), vendorId);

    internal static Seq<LocalPad> FindUsbDevices() =>
        HidDevices()
            .Filter(d => IsKnownVendor(d.VendorID))
            .Bind(d => Serial(d).Map(s => (d.VendorID, d.ProductID, s)).ToSeq())
            .Distinct()
            .Map(x => LocalPad.Of(x.VendorID, x.ProductID, x.s));

    static Seq<HidDevice> Interfaces(LocalPad pad) =>
        HidDevices().Filter(d => d.VendorID == pad.__VendorId && d.ProductID == pad.__ProductId &&
                                 Serial(d).Map(s => s == pad.__SerialNumber).IfNone(false));

    static Option<HidStream> Open(LocalPad pad) =>
        Interfaces(pad).EndpointZero().Bind(d => d.TryOpen(out HidStream s) ? Some(s) : None);

    static Option<T> Use<T>(LocalPad pad, Func<HidStream, T> io)
    {
        try
        {
            var kept = openStreams.Find(pad.ToString());
            if (kept.IsSome) return kept.Map(io);

            return Open(pad).Map(s =>
            {
                using (s) return io(s);
            });
        }
        catch (Exception e)
        {
            logger.Error(e, "HID I/O failed.");
            return None;
        }
    }

    internal static Option<byte[]> GetFeature(LocalPad pad) =>
        Use(pad, s =>
        {
            var report = new byte[Command.ReportSize];
            s.GetFeature(report);
            return report;
        });

    internal static bool SetFeature(LocalPad pad, byte[] report) =>
        Use(pad, s =>
        {
            s.SetFeature(report);
            return true;
        }).IfNone(false);

    /// <summary>
    /// The buffer is a row of 65-byte direct-write blocks, each sent as one output report.
    /// </summary>
    internal static bool WriteFileBuffer(LocalPad pad, byte[] buffer) =>
        Use(pad, s =>
        {
            for (var i = 0; i + Command.ReportSize <= buffer.Length; i += Command.ReportSize)
                s.Write(buffer, i, Command.ReportSize);
            return true;
        }).IfNone(false);

    internal static Option<IDisposable> OpenStreamToDispose(LocalPad pad) =>
        Open(pad).Map(s =>
        {
            var key = pad.ToString();
            lock (gate) openStreams = openStreams.AddOrUpdate(key, s);
            s.Closed += (_, _) =>
            {
                lock (gate) openStreams = openStreams.Filter(x => x != s);
            };
            return (IDisposable)s;
        });

    /// <summary>
    /// Calls back once when no interface of the pad is listed any more.
    /// </summary>
    internal static Unit SetDisconnect(LocalPad pad, Action callback)
    {
        ResetDisconnect(pad);
        EventHandler<DeviceListChangedEventArgs> changed = null!;
        changed = (_, _) =>
        {
            if (!Interfaces(pad).IsEmpty) return;
            DeviceList.Local.Changed -= changed;
            callback();
        };
        lock (gate) disconnects = disconnects.AddOrUpdate(pad.ToString(), changed);
        Try(() => DeviceList.Local.Changed += changed).IfFail(e => logger.Error(e));
        return unit;
    }

    internal static Unit ResetDisconnect(LocalPad pad)
    {
        lock (gate)
        {
            disconnects.Find(pad.ToString()).Iter(h => DeviceList.Local.Changed -= h);
            disconnects = disconnects.Remove(pad.ToString());
        }
        return unit;
    }

    /// <summary>
    /// Reads input reports on a stream of its own until the token is cancelled.
    /// </summary>
    internal static bool StartReceiver(Device device, DataReceived dataReceived, CancellationToken token) =>
        (device is LocalPad pad ? Open(pad) : None).Map(s =>
        {
            Task.Factory.StartNew(() => Receive(s, dataReceived, token), TaskCreationOptions.LongRunning);
            return true;
        }).IfNone(false);

    static void Receive(HidStream s, DataReceived dataReceived, CancellationToken token)
    {
        using (s)
        using (token.Register(s.Close))
        {
            s.ReadTimeout = HidCommander.forceGetinputReport ? 100 : Timeout.Infinite;
            var report = new byte[s.Device.GetMaxInputReportLength()];
            while (!token.IsCancellationRequested)
            {
                try
                {
                    var n = s.Read(report, 0, report.Length);
                    if (0 < n) dataReceived(report.Take(n).ToArray());
                }
                catch (TimeoutException)
                {
                }
                catch (Exception e)
                {
                    if (!token.IsCancellationRequested) logger.Error(e, "Input reports stopped.");
                    return;
                }
            }
        }
    }
}
