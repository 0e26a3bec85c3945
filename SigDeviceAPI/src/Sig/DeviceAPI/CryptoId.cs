using LanguageExt;
using System.Xml.Linq;
using static LanguageExt.Prelude;
using static Sig.DeviceAPI.Internal.XmlFunctions;

namespace Sig.DeviceAPI;

/// <summary>
/// Crypto key identifier. The first 4 bits are for the Exutive Key, 
/// the second 4  bits are for the country where the admin is from.
/// Please visit the cryptoKeys.xml to see, which CryptoIds you can choose.
/// </summary>
public partial class CryptoId
{
    private readonly string id;
    private readonly Option<XElement> cryptoIdInfo;

    private CryptoId(string id, Option<XElement> cryptoIdInfo)
    {
        this.id = id;
        this.cryptoIdInfo = cryptoIdInfo;
    }

    /// <summary>
    /// Built from an id alone, with no XML info, so Description gives empty and the lengths give 0.
    /// </summary>
    internal static CryptoId Of(string id) => new CryptoId(id, None);

    /// <summary>
    /// Takes the first id element only; with no id element it returns None.
    /// </summary>
    internal static Option<CryptoId> Of(XElement xElement)
    {
        return
            xElement.IdElements()
                .Map(idElement => new CryptoId(idElement.Value, Some(xElement)))
                .HeadOrNone();
    }

    /// <summary>
    /// None when the id does not parse as a byte.
    /// </summary>
    internal Option<byte> ToByte() => parseByte(id);

    /// <summary>
    /// Two ids are equal by their id string alone; the XML info is ignored.
    /// </summary>
    public override bool Equals(object? obj) => obj is CryptoId other && this.id == other.id;

    public override string ToString() => this.id;

    public override int GetHashCode() => id?.GetHashCode() ?? 0;

    private Option<string> _description => cryptoIdInfo.Bind(x => x.GetNode("description"));
    public string Description => _description.IfNone(string.Empty);

    public int PadCertLength => _padCertLength.IfNone(0);
    /// <summary>
    /// Length in bits; for example 128 bytes gives 1024.
    /// </summary>
    public int PadCertLength_bit => 8 * PadCertLength;

    public int PadNotaryLength => _padNotarLength.IfNone(0);

    public int PadNotaryLength_bit
    {
        get {
            return  8 * PadNotaryLength;
        }
    }
}
