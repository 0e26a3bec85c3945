using System.Text;
using System.Xml;
using NLog;
using LanguageExt;
using Sig.DeviceAPI.Internal.Crypto;

namespace Sig.DeviceAPI.Internal.Crypto;
/// <summary>
/// Receives a driver certificate file in xml format, parses it, and offers its content in string and byte format.
/// </summary>
internal class FileDriverCertParser : DriverCertParser {

    /// <summary>
    /// Logger.
    /// </summary>
    private static readonly Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Xml prefix of the applications name.
    /// </summary>
    public const string ApplicationNamePrefix = "ApplicationName";

    /// <summary>
    /// Xml prefix of the applications company name.
    /// </summary>
    public const string CompanyNamePrefix = "CompanyName";

    /// <summary>
    /// Xml prefix of the applications company address.
    /// </summary>
    public const string CompanyAddressPrefix = "CompanyAddress";

    /// <summary>
    /// Xml prefix of the applications company emailaddress.
    /// </summary>
    public const string CompanyEmailPrefix = "CompanyEmail";

    /// <summary>
    /// Xml prefix of the applications allowed devices list.
    /// </summary>
    public const string AllowedDevicesPrefix = "AllowedDevices";

    /// <summary>
    /// Xml prefix of the licenses expiry date.
    /// </summary>
    public const string ExpiryDatePrefix = "ExpiryDate";

    /// <summary>
    /// Xml prefix of the applications clear text signature.
    /// </summary>
    public const string SignaturePrefix = "Signature";

    /// <summary>
    /// Xml prefix of the applications certificate.
    /// </summary>
    public const string CertificateDataPrefix = "CertificateData";

    /// <summary>
    /// The parsed xml tags and their texts in the order they are hashed.
    /// </summary>
    private List<(string descriptor, string xmlText)> nodes;

    /// <summary>
    /// Gets the signature byte array.
    /// </summary>
    public byte[] Signature => Convert.FromBase64String(this.SignatureBase64);

    /// <summary>
    /// Gets the certificate byte array.
    /// </summary>
    public byte[] Certificate => Convert.FromBase64String(this.CertificateBase64);

    /// <summary>
    /// Gets the application name.
    /// </summary>
    public string ApplicationName { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the applications company name.
    /// </summary>
    public string CompanyName { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the applications company address.
    /// </summary>
    public string CompanyAddress { get; internal set; } = string.Empty;

    /// <summary>
    /// Gets the applications company email.
    /// </summary>
    public string CompanyEmail { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the applications allowed devices.
    /// </summary>
    public string AllowedDevices { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the licenses expiry date.
    /// </summary>
    public string ExpiryDate { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the applications signature string.
    /// </summary>
    public string SignatureBase64 { get; private set; } = string.Empty;

    /// <summary>
    /// Gets the applications certificate string.
    /// </summary>
    public string CertificateBase64 { get; private set; } = string.Empty;

    /// <summary>
    /// UTF-8 is used for both the tag names and the texts in DataForHash; changing it changes the
    /// bytes that are signed.
    /// </summary>
    private Encoding encoding = Encoding.UTF8;

    /// <summary>
    /// This byte array represents the bom marker for UTF8.
    /// </summary>
    private readonly byte[] bomBytes = [0xEF, 0xBB, 0xBF];

    /// <summary>
    /// Reads and parses the driver certificate xml file at the given path.
    /// </summary>
    /// <param name="path">File path to the driver certificate xml file.</param>
    public FileDriverCertParser(string path) {
        // A missing file is only logged; XmlReader.Create then throws.
        if( !File.Exists(path) ) {
            logger.Error("The DriverXmlCertificate file does not exist in the path {path}", path);
        }
        this.nodes = new();
        // The reader is disposed here, but the overload taking an XmlReader leaves disposal to the
        // caller.
        using( XmlReader reader = XmlReader.Create(path) ) {
            ParseNodes(reader);
        }
    }

    public FileDriverCertParser(XmlReader reader) {
        this.nodes = new();
        ParseNodes(reader);
    }

    /// <summary>
    /// Parses an xml string to get the license information.
    /// </summary>
    void ParseNodes(XmlReader reader) {
        // Holds the most recent start tag, so text is assigned to the tag that precedes it.
        string element = "";
        while( reader.Read() ) {
            // Names are matched exactly and without namespace handling, and an unknown tag's text
            // is ignored.
            if( XmlNodeType.Element == reader.NodeType ) {
                element = reader.Name;
            } else if( XmlNodeType.Text == reader.NodeType ) {
                switch( element ) {
                    case ApplicationNamePrefix:
                        ApplicationName = reader.Value;
                        // Each text node is appended in document order, so a repeated tag, or text
                        // split by a comment, adds several hashed entries while the property keeps
                        // only the last value.
                        nodes.Add((element, reader.Value));
                        break;
                    case CompanyNamePrefix:
                        CompanyName = reader.Value;
                        nodes.Add((element, reader.Value));
                        break;
                    case CompanyAddressPrefix:
                        CompanyAddress = ReplaceCertainCharsWithSpaces(reader.Value);
                        // The normalised address, not the raw text, is hashed, so line-ending
                        // differences between systems do not break the signature.
                        nodes.Add((element, CompanyAddress));
                        break;
                    case CompanyEmailPrefix:
                        CompanyEmail = reader.Value;
                        nodes.Add((element, reader.Value));
                        break;
                    case AllowedDevicesPrefix:
                        AllowedDevices = reader.Value;
                        nodes.Add((element, reader.Value));
                        break;
                    case ExpiryDatePrefix:
                        ExpiryDate = reader.Value;
                        nodes.Add((element, reader.Value));
                        break;
                    // The signature and certificate are kept out of nodes because they are not
                    // part of the signed data.
                    case SignaturePrefix:
                        SignatureBase64 = reader.Value;
                        break;
                    case CertificateDataPrefix:
                        CertificateBase64 = reader.Value;
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Replaces line breaks and tabs with spaces and collapses repeated spaces into one,
    /// so that the address text is the same on every OS.
    /// </summary>
    private string ReplaceCertainCharsWithSpaces(string text) {
        // "\r\n" becomes two spaces, which the loop below collapses into one.
        text = text.Replace("\n", " ");
        text = text.Replace("\r", " ");
        text = text.Replace("\t", " ");
        // Repeats until no double space is left; for example "a \t\n b" gives "a b".
        while( text.Contains("  ") ) {
            text = text.Replace("  ", " ");
        }
        return text;
    }


    /// <inheritdoc cref="DriverCertParser.DataForHash"/> 
    public IEnumerable<byte> DataForHash {
        // Per field this is tag bytes, then EF BB BF, then text bytes; for example "CompanyName"
        // and "X" give 11 + 3 + 1 = 15 bytes. The result is rebuilt on every read.
        get {
            var bytes = new List<byte>();
            foreach( var item in nodes ) {
                var prefix = item.descriptor;
                var text = item.xmlText;
                bytes.AddRange(encoding.GetBytes(prefix));
                // The three BOM bytes act as the separator between a tag name and its text.
                bytes.AddRange(bomBytes);
                bytes.AddRange(encoding.GetBytes(text));
            }
            return bytes;
        }
    }

}
