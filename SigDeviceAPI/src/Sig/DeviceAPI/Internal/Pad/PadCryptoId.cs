/*
 * Turns the pad's crypto-id table into an XML list of id, description and key lengths. The raw
 * table is either taken from a Pad device's CryptoIdInfos or read fresh from transfer RAM as data
 * kind 5. Parsing runs through a catch-all that logs and returns None, so a short or malformed
 * buffer never throws to the caller.
 */
using System;
using System.Xml;
using LanguageExt;
using NLog;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static class PadCryptoId
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static Option<string> GetCryptoIdInfosAsXml(
            this Sig.DeviceCom.Device device)
        {
            // Devices that are not a Pad yield None here, and so yield no XML.
            var bytes = GetCryptoIdInfoBytes(device);

            return from infos in bytes
                   from xml in ParseCryptoInfos(infos)
                   select xml;
        }

        internal static Option<byte[]> GetCryptoIdInfosNow(Sig.DeviceCom.Device devInfo)
        {
            return devInfo.Lock(() =>
            {
                byte cryptoId = 0x00; //note this data is not crypto specific

                // Optional turns a null read into None, and NoneIfEmpty does the same for a
                // zero-length array. As a result, callers only ever see a non-empty buffer.
                return
                    Prelude.Optional(
                        BinaryReader.ReadTransferRam(
                            devInfo,
                            cryptoId,
                            5
                        )
                    )
                    .Bind(NoneIfEmpty);
            });
        }

        static Option<T[]> NoneIfEmpty<T>(T[] ts) => ts.Length == 0 ? None : Some(ts);

        static Option<string> ParseCryptoInfos(byte[] infos)
        {
            try
            {
                return BuildCryptoInfosXml(infos);
            }
            catch (Exception ex)
            {
                // Array.Copy and indexing throw when the buffer is shorter than its count byte
                // claims. Such exceptions end here and become None.
                logger.Error(ex, "Caught exception.");
                return None;
            }
        }

        internal static Option<byte[]> GetCryptoIdInfoBytes(Sig.DeviceCom.Device device) =>
            device is Sig.DeviceCom.Pad p
            ? p.CryptoIdInfos()
            : None;

        /// <summary>
        /// Byte 0 is the entry count, and entry i starts at offset 1 + 67*i. Each entry holds a
        /// 1-byte id, a 62-byte NUL-padded ASCII description, then two 2-byte key lengths. A count
        /// of 0 yields an empty list element.
        /// </summary>
        internal static Option<string> BuildCryptoInfosXml(byte[] infos)
        {
            int numCryptoIds = infos[0];

            var (doc, root) = CreateCryptoInfoDocument();

            //each entry is 67 bytes long
            //	parse byte buffer and populate xml
            byte[] sCryptoIdDesc = new byte[62];
            // The scratch buffers are reused for every entry; each copy fully overwrites them.
            byte[] sPadKeyLength = new byte[2];
            byte[] sNotaryKeyLength = new byte[2];

            int arrayIndex = 0;
            for (int i = 0; i < numCryptoIds; i++)
            {
                // For the second entry (arrayIndex 67), the id is at 68, the description at
                // 69–130, the pad key length at 131–132 and the notary key length at 133–134.
                string id = infos[arrayIndex + 1].ToString();
                System.Array.Copy(infos, arrayIndex + 2, sCryptoIdDesc, 0, sCryptoIdDesc.Length);
                System.Array.Copy(infos, arrayIndex + 64, sPadKeyLength, 0, sPadKeyLength.Length);
                System.Array.Copy(infos, arrayIndex + 66, sNotaryKeyLength, 0, sNotaryKeyLength.Length);

                string cryptoIdDescription = System.Text.Encoding.ASCII.GetString(sCryptoIdDesc).Replace("\0", string.Empty);
                // BitConverter reads the two bytes in the host's byte order.
                string cryptoIdPadKeyLength = BitConverter.ToInt16(sPadKeyLength, 0).ToString();
                string cryptoIdNotaryKeyLength = BitConverter.ToInt16(sNotaryKeyLength, 0).ToString();
                arrayIndex += 67;

                AppendCryptoInfo(doc, root, id, cryptoIdDescription, cryptoIdPadKeyLength, cryptoIdNotaryKeyLength);
            }

            return doc.OuterXml;
        }

        /// <summary>
        /// Creates an empty document with a UTF-8 declaration and returns the root element for
        /// AppendCryptoInfo to fill.
        /// </summary>
        internal static (XmlDocument, XmlElement) CreateCryptoInfoDocument()//procedural
        {
            var doc = new XmlDocument();
            XmlElement? cidi;
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", null, null);
            xmldecl.Encoding = "UTF-8";
            cidi = doc.DocumentElement;
            // DocumentElement is still null at this point, so the declaration is added as the
            // first node, ahead of the root appended next.
            doc.InsertBefore(xmldecl, cidi);
            doc.CreateWhitespace("\r\n");
            cidi = doc.CreateElement("CryptoIDInfoList");
            doc.AppendChild((XmlNode)cidi);
            // The namespace is set as a plain attribute on the root element. Child elements are
            // created without a namespace.
            doc.DocumentElement.SetAttribute("xmlns", "http://www.vendor.example/CryptoIDContaineInfoXMLSchema");
            return (doc, cidi);
        }

        /// <summary>
        /// Appends one CryptoIDInfo element with id, description, padCertLength and padNotaryLength
        /// children. The pad key length fills padCertLength and the notary key length fills
        /// padNotaryLength.
        /// </summary>
        internal static void AppendCryptoInfo(XmlDocument doc, XmlElement root, string cryptoId, string cryptoIdDescription, string cryptoIdPadKeyLength, string cryptoIdNotaryKeyLength)
        {
            XmlElement cidiChild = doc.CreateElement("CryptoIDInfo");
            XmlElement? topLevelElem = doc.CreateElement("id");
            topLevelElem.InnerText = cryptoId;
            cidiChild.AppendChild(topLevelElem);

            topLevelElem = doc.CreateElement("description");
            topLevelElem.InnerText = cryptoIdDescription;
            cidiChild.AppendChild(topLevelElem);

            topLevelElem = doc.CreateElement("padCertLength");
            topLevelElem.InnerText = cryptoIdPadKeyLength;
            cidiChild.AppendChild(topLevelElem);

            topLevelElem = doc.CreateElement("padNotaryLength");
            topLevelElem.InnerText = cryptoIdNotaryKeyLength;
            cidiChild.AppendChild(topLevelElem);
            root.AppendChild(cidiChild);
        }
    }
}
