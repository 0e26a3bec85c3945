/*
 * Collects the crypto ID descriptions stored on the pad and renders them as an XML document.
 * GetInfos tries binary reads for crypto IDs 0, 1 and 2 under the shared lock and keeps the last
 * read that returned data. ParseCryptoInfos decodes that buffer into one CryptoIDInfo element per
 * record. GetInfosAsXml chains the two steps so that any failure yields None.
 */
using System;
using System.Linq;
using System.Xml;

using LanguageExt;

using NLog;

using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.Driver.Pad
{
    static class PadCryptoId
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        internal static Option<string> GetInfosAsXml()
        {
            var infos = GetInfos();

            return infos.Bind(ParseCryptoInfos);
        }

        static Option<byte[]> GetInfos()
        {
            lock (ComLock)
            {
                // Range(0, 3) yields the three IDs 0, 1 and 2, and failed reads are dropped. For
                // example, if only IDs 0 and 2 answer, the buffer from ID 2 is the one used.
                var allCryptoIds = Range(0, 3)
                    .Select(ReadCryptoIdInfo)
                    .Where(info => info != null)
                    .Cast<byte[]>()
                    .ToArray();
                if (!allCryptoIds.Any())
                {
                    logger.Error("Could not read crypto id");
                    return None;
                }

                return allCryptoIds.LastOrDefault();
            }
        }

        /// <summary>
        /// Reads with the ID passed in instead of CryptoID.CryptoIdChoice. Null means either no
        /// device or a read result of zero or less.
        /// </summary>
        static byte[]? ReadCryptoIdInfo(int cryptoId)
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. EnumerateDevices, SetDevice.");
                return null;
            }

            var reader = new WelrarenComBinaryReader(DevInfo.DeviceHandle, DevInfo.IsTRAMAddressingSupported, cryptoId);
            // A failed read returns null instead of an array.
            if (reader.ReadData((byte) DataRequestType.CryptoIDInfo) <= 0)
            {
                return null;
            }
            return reader.ToArray();
        }

        static Option<string> ParseCryptoInfos(byte[] infos)
        {
            void AppendCryptoIdNode(XmlDocument doc, XmlElement root, string cryptoId, string cryptoIdDescription,
                string cryptoIdPadKeyLength, string cryptoIdNotaryKeyLength)
            {
                var node = doc.CreateElement("CryptoIDInfo");

                var cryptoIdNode = doc.CreateElement("id");
                cryptoIdNode.InnerText = cryptoId;
                node.AppendChild(cryptoIdNode);

                var cryptoIdDescriptionNode = doc.CreateElement("description");
                cryptoIdDescriptionNode.InnerText = cryptoIdDescription;
                node.AppendChild(cryptoIdDescriptionNode);

                var cryptoIdPadKeyLengthNode = doc.CreateElement("padCertLength");
                cryptoIdPadKeyLengthNode.InnerText = cryptoIdPadKeyLength;
                node.AppendChild(cryptoIdPadKeyLengthNode);

                var cryptoIdNotaryKeyLengthNode = doc.CreateElement("padNotaryLength");
                cryptoIdNotaryKeyLengthNode.InnerText = cryptoIdNotaryKeyLength;
                node.AppendChild(cryptoIdNotaryKeyLengthNode);

                root.AppendChild(node);
            }

            try
            {
                // Byte 0 holds the record count, and each 67-byte record holds an ID byte, a
                // 62-byte zero-padded ASCII description and two 16-bit lengths. For example,
                // record 0 has its ID at byte 1, its description at bytes 2 to 63 and its lengths
                // at 64-65 and 66-67. Record 1 then starts at byte 68.
                var nrCryptoIds = infos[0];
                var (doc, root) = CreateEmptyXmlDocumentWithRootNode();

                var certByte = new byte[62];
                var certNotaryByte = new byte[2];
                var certNotaryKeyByte = new byte[2];
                var offset = 0;

                for (var i = 0; i < nrCryptoIds; ++i)
                {
                    var cryptoId = infos[offset + 1].ToString();
                    Array.Copy(infos, offset + 2, certByte, 0, certByte.Length);
                    Array.Copy(infos, offset + 64, certNotaryByte, 0, certNotaryByte.Length);
                    Array.Copy(infos, offset + 66, certNotaryKeyByte, 0, certNotaryKeyByte.Length);

                    var cryptoIdDescription = System.Text.Encoding.ASCII.GetString(certByte).Replace("\0", string.Empty);
                    // BitConverter reads each pair of bytes in the platform's byte order.
                    var cryptoIdPadKeyLength = BitConverter.ToInt16(certNotaryByte, 0).ToString();
                    var cryptoIdNotaryKeyLength = BitConverter.ToInt16(certNotaryKeyByte, 0).ToString();

                    offset += 67;

                    AppendCryptoIdNode(doc, root, cryptoId, cryptoIdDescription, cryptoIdPadKeyLength,
                        cryptoIdNotaryKeyLength);
                }

                // A record count of zero still returns a document with an empty list root.
                return doc.OuterXml;
            }
            catch (Exception exc)
            {
                // A buffer shorter than the record count implies makes indexing or Array.Copy
                // throw. That ends in None rather than a partial document.
                logger.Error(exc, "Caught exception.");
                return None;
            }
        }

        /// <summary>
        /// Builds a document with a UTF-8 declaration followed by an empty CryptoIDInfoList root
        /// carrying a default namespace attribute. DocumentElement is still null when the
        /// declaration is inserted, so InsertBefore appends it as the first node.
        /// </summary>
        internal static (XmlDocument, XmlElement) CreateEmptyXmlDocumentWithRootNode()
        {
            var doc = new XmlDocument();
            XmlElement root;
            var declaration = doc.CreateXmlDeclaration("1.0", null, null);
            declaration.Encoding = "UTF-8";
            root = doc.DocumentElement;
            doc.InsertBefore(declaration, root);
            doc.CreateWhitespace("\r\n");
            root = doc.CreateElement("CryptoIDInfoList");
            doc.AppendChild(root);
            doc.DocumentElement.SetAttribute("xmlns", "http://www.vendor.example/CryptoIDContaineInfoXMLSchema");
            return (doc, root);
        }
    }
}
