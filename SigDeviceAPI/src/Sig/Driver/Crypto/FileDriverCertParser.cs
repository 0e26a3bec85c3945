/*
 * Reads a driver certificate XML document in one forward pass and stores the text of each
 * recognised element in the property matching the element's name. The six descriptive fields are
 * also appended, in document order, to a list of name and value pairs; the signature and
 * certificate text are kept out of that list. DataForHash turns the list into the bytes the
 * signature is checked against, and Signature and Certificate decode their Base64 text on each
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Sig.Driver.Crypto
{
    internal class FileDriverCertParser : DriverCertParser
    {
        public const string ApplicationNamePrefix = "ApplicationName";
        public const string CompanyNamePrefix = "CompanyName";
        public const string CompanyAddressPrefix = "CompanyAddress";
        public const string CompanyEmailPrefix = "CompanyEmail";
        public const string AllowedDevicesPrefix = "AllowedDevices";
        public const string ExpiryDatePrefix = "ExpiryDate";
        public const string SignaturePrefix = "Signature";
        public const string CertificateDataPrefix = "CertificateData";

        /// <summary>
        /// Ordered name and value pairs for hashing; a repeated element adds a second pair, while
        /// its property keeps only the last value.
        /// </summary>
        private List<(string, string)> nodes;

        public byte[] Signature => Convert.FromBase64String(SignatureBase64);

        public byte[] Certificate => Convert.FromBase64String(CertificateBase64);

        public string ApplicationName { get; private set; } = String.Empty;

        public string CompanyName { get; private set; } = String.Empty;

        public string CompanyAddress { get; internal set; } = String.Empty;

        public string CompanyEmail { get; private set; } = String.Empty;

        public string AllowedDevices { get; private set; } = String.Empty;

        public string ExpiryDate { get; private set; } = String.Empty;

        public string SignatureBase64 { get; private set; } = String.Empty;

        public string CertificateBase64 { get; private set; } = String.Empty;

        private Encoding encoding = Encoding.UTF8;
        /// <summary>
        /// Inserted between each name and value in DataForHash; Encoding.UTF8.GetBytes adds no
        /// preamble, so these bytes appear only where they are added explicitly.
        /// </summary>
        private readonly byte[] bomBytes = new byte[] { 0xEF, 0xBB, 0xBF }; // UTF8 Byte order mark (BOM)

        public FileDriverCertParser(string path)
        {
            nodes = new List<(string, string)>();

            // This overload creates the reader and disposes it; the XmlReader overload leaves
            // disposal to the caller.
            using (XmlReader reader = XmlReader.Create(path))
            {
                ParseNodes(reader);
            }
        }

        public FileDriverCertParser(XmlReader reader)
        {
            nodes = new List<(string, string)>();
            ParseNodes(reader);
        }

        private void ParseNodes(XmlReader reader)
        {
            // Holds the name of the most recently opened element, so a text node is credited to
            // the element whose start tag came last; CDATA, whitespace and other node types are
            // skipped.
            string currentElementType = "";

            while (reader.Read())
            {
                if (XmlNodeType.Element == reader.NodeType)
                {
                    currentElementType = reader.Name;
                }
                else if (XmlNodeType.Text == reader.NodeType)
                {
                    switch (currentElementType)
                    {
                        case ApplicationNamePrefix:
                            ApplicationName = reader.Value;
                            nodes.Add((currentElementType, reader.Value));
                            break;
                        case CompanyNamePrefix:
                            CompanyName = reader.Value;
                            nodes.Add((currentElementType, reader.Value));
                            break;
                        case CompanyAddressPrefix:
                            // The address is normalised before it is stored and recorded, so the
                            // hash sees the normalised text rather than the raw XML text.
                            CompanyAddress = ReplaceCertainCharsWithSpaces(reader.Value);
                            nodes.Add((currentElementType, CompanyAddress));
                            break;
                        case CompanyEmailPrefix:
                            CompanyEmail = reader.Value;
                            nodes.Add((currentElementType, reader.Value));
                            break;
                        case AllowedDevicesPrefix:
                            AllowedDevices = reader.Value;
                            nodes.Add((currentElementType, reader.Value));
                            break;
                        case ExpiryDatePrefix:
                            ExpiryDate = reader.Value;
                            nodes.Add((currentElementType, reader.Value));
                            break;
                        case SignaturePrefix:
                            SignatureBase64 = reader.Value;
                            break;
                        case CertificateDataPrefix:
                            CertificateBase64 = reader.Value;
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns line feeds, carriage returns and tabs into spaces and then collapses runs of
        /// spaces until none are doubled, e.g. "A\r\n  B" becomes "A    B" and then "A B"; a single
        /// leading or trailing space is kept.
        /// </summary>
        private string ReplaceCertainCharsWithSpaces(string text)
        {
            text = text.Replace("\n", " ");
            text = text.Replace("\r", " ");
            text = text.Replace("\t", " ");

            while (text.Contains("  "))
            {
                text = text.Replace("  ", " ");
            }

            return text;
        }

        public IEnumerable<byte> DataForHash
        {
            get
            {
                // Built fresh on every read as name bytes, marker bytes and value bytes for each
                // pair in order; the pair ("CompanyName", "X") adds the UTF-8 of CompanyName, then
                // EF BB BF, then the UTF-8 of X.
                var dataForHash = new List<byte>();

                foreach (var node in nodes)
                {
                    var nameData = node.Item1;
                    var valueData = node.Item2;

                    dataForHash.AddRange(encoding.GetBytes(nameData));
                    dataForHash.AddRange(bomBytes);
                    dataForHash.AddRange(encoding.GetBytes(valueData));
                }

                return dataForHash;
            }
        }
    }
}
