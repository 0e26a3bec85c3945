/*
 * Extension methods let callers work through IDeviceProperties while the operations live on the
 * concrete DeviceProperties class. All methods except GetCryptoIds go through
 * CallDeviceProperties, which runs the operation only when the instance is a DeviceProperties and
 * otherwise logs a warning and yields None. Each public method turns None into a fixed fallback:
 * false for the setters, null for GetCryptoId, an empty list for notary keys and 3 for the
 * transport protocol. GetCryptoIds instead parses the CryptoIDInfo text itself.
 */
using System.Collections.Immutable;
using Sig.DeviceAPI.Internal;
using LanguageExt;
using static LanguageExt.Prelude;
using static Sig.DeviceAPI.Internal.XmlFunctions;

// ReSharper disable once CheckNamespace
namespace Sig.DeviceAPI;

public static class IDevicePropertiesEx
{
    private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    public static ImmutableList<CryptoId> GetCryptoIds(this IDeviceProperties deviceProperties)
    {
        // Null or whitespace text, or text XParse rejects, gives an empty list. Otherwise only
        // elements passing HasIdElement are kept, and those for which CryptoId.Of yields None are
        // dropped.
        return Optional(deviceProperties.CryptoIDInfo)
            .Bind(x => string.IsNullOrWhiteSpace(x) ? None : Some(x))
            .Bind(XParse)
            .ToSeq()
            .Bind(CryptoIdInfoElements)
            .Filter(HasIdElement)
            .Bind(x => CryptoId.Of(x).ToSeq())
            .ToImmutableList();
    }

    public static bool SetCryptoId(this IDeviceProperties deviceProperties, CryptoId cryptoId)
    {
        // The result is wrapped in Some so IfNone(false) can cover the wrong-type case.
        return CallDeviceProperties(deviceProperties, d => Some(DeviceProperties.SetCryptoId(d, cryptoId))).IfNone(false);
    }

    public static CryptoId GetCryptoId(this IDeviceProperties deviceProperties)
    {
        // Gives null when the instance is not a DeviceProperties.
        var x = CallDeviceProperties(deviceProperties, d => d.GetTheCryptoId());
        return x.IfNoneUnsafe(() => null);
    }

    /// <summary>
    /// Flatten merges the optional key collection into one sequence, so a wrong instance type gives
    /// an empty list.
    /// </summary>
    public static ImmutableList<byte[]> GetNotaryKeys(this IDeviceProperties deviceProperties) =>
        CallDeviceProperties(deviceProperties, DeviceProperties.GetNotaryKeys)
            .ToSeq()
            .Flatten().ToImmutableList();

    public static bool SetTransPortProtocol(this IDeviceProperties deviceProperties, int protocol)
    {
        logger.Debug("Initiating SetTransPortProtocol ...");
        var result = CallDeviceProperties(deviceProperties, d => Some(DeviceProperties.SetTransPortProtocol(d, protocol))).IfNone(false);
        logger.Debug("SetTransPortProtocol returned {ret}", result.ToString());
        return result;
    }

    public static int GetTransPortProtocol(this IDeviceProperties deviceProperties)
    {
        logger.Debug("Initiating GetTransPortProtocol ...");
        // Any instance other than DeviceProperties reports 3.
        var result = CallDeviceProperties(deviceProperties, d => Some(DeviceProperties.GetTransPortProtocol(d))).IfNone(3);
        logger.Debug("GetTransPortProtocol returned {ret}", result.ToString());
        return result;
    }

    /// <summary>
    /// This overload wraps a plain result. The one below takes calls that already return an Option,
    /// so their None is kept rather than nested.
    /// </summary>
    private static Option<T> CallDeviceProperties<T>(IDeviceProperties deviceProperties,
        Func<DeviceProperties, T> call)
    {
        switch (deviceProperties)
        {
            case DeviceProperties x:
                return call(x);
            default:
                logger.Warn("Unknown type.");
                return None;
        }
    }

    private static Option<T> CallDeviceProperties<T>(
        IDeviceProperties deviceProperties, Func<DeviceProperties, Option<T>> call)
    {
        switch (deviceProperties)
        {
            case DeviceProperties x:
                return call(x);
            default:
                logger.Warn("Unknown type.");
                return None;
        }
    }
}
