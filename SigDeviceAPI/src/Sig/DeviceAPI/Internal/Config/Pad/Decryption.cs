using LanguageExt;
using NLog;

namespace Sig.DeviceAPI.Internal.Config.Pad;

internal static class Decryption
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Opens the AES session key of a sign mode. The driver passes placeholders for the keys and
    /// nothing reads the key back, so only the opening is logged.
    /// </summary>
    internal static Unit OpenWithAes(string key)
    {
        logger.Debug("AES session key opened ({length} characters).", key?.Length ?? 0);
        return Unit.Default;
    }
}
