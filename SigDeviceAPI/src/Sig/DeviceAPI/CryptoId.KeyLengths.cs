/*
 * Reads padCertLength and padNotaryLength from cryptoIdInfo as integers; a missing node or
 * unparsable text gives None.
 */
using LanguageExt;
using static LanguageExt.Prelude;
using static Sig.DeviceAPI.Internal.XmlFunctions;

namespace Sig.DeviceAPI;

public partial class CryptoId
{
    private Option<int> _padCertLength => cryptoIdInfo.Bind(x => x.GetNode("padCertLength")).Bind(parseInt);

    private Option<int> _padNotarLength => cryptoIdInfo.Bind(x => x.GetNode("padNotaryLength")).Bind(parseInt);
}
