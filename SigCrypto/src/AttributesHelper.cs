using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.X509;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;

namespace Sig.Crypto
{
    /// <summary>
    /// The signed attributes of a signature, each with one value in a plain DER form: bytes as
    /// OCTET STRING, text as UTF8String, zipped text as OCTET STRING of the gzip (RFC 1952) of its
    /// UTF-8 bytes, numbers as INTEGER, time as GeneralizedTime (UTC), a certificate as its DER
    /// Certificate structure. The driver certificate is an XML document, so it goes as bytes.
    /// </summary>
    internal static class AttributesHelper
    {
        /// <summary>
        /// content-type (id-data) and message-digest, the two attributes CMS requires (RFC 5652 5.3).
        /// </summary>
        internal static Asn1EncodableVector BuildSignedAttributesVector(byte[] contentDigest) => new Asn1EncodableVector(
            Wrap(CmsAttributes.ContentType.Id, BouncyOidList.Pkcs7IdData()),
            Wrap(OidList.MessageDigest, new DerOctetString(contentDigest)));

        internal static Attribute WrapContentDigest(byte[] contentDigest) => Wrap(OidList.DOT_PRIRAVO_DOC_CONTENT_DIGEST, new DerOctetString(contentDigest));

        internal static Attribute WrapBioKey(byte[] encryptedAesKey) => Wrap(OidList.DOT_PRIRAVO_DOC_BIOKEY, new DerOctetString(encryptedAesKey));

        internal static Attribute WrapBioText(string bioText) => Wrap(OidList.DOT_PRIRAVO_DOC_BIODATA_TEXT, new DerUtf8String(bioText));

        internal static Attribute WrapBioTextZipped(string bioText) => Wrap(OidList.DOT_PRIRAVO_DOC_BIODATA_TEXT_ZIPPED, new DerOctetString(Zip(bioText)));

        internal static Attribute WrapBioBlocks(byte[] bioBlocks) => Wrap(OidList.DOT_PRIRAVO_DOC_BIODATA_BLOCKS, new DerOctetString(bioBlocks));

        internal static Attribute WrapNotaryCert(X509Certificate2 notaryCert) => Wrap(OidList.DOT_PRIRAVO_DOC_NOTARY_CERT, X509CertificateStructure.GetInstance(notaryCert.RawData));

        internal static Attribute WrapNotaryKey(byte[] notaryKey) => Wrap(OidList.DOT_PRIRAVO_DOC_NOTARY_KEY, new DerOctetString(notaryKey));

        internal static Attribute WrapNotaryInfo(string notaryInfo) => Wrap(OidList.DOT_PRIRAVO_DOC_NOTARY_INFO, new DerUtf8String(notaryInfo));

        internal static Attribute WrapOpenState(int openState) => Wrap(OidList.DOT_PRIRAVO_DOC_DEVICE_OPENSTATE, new DerInteger(openState));

        internal static Attribute WrapDeviceTime(DateTime time) => Wrap(OidList.DOT_PRIRAVO_DOC_DEVICE_TIME, new DerGeneralizedTime(time.ToUniversalTime()));

        internal static Attribute WrapDeviceSerialNumber(string serialNumber) => Wrap(OidList.DOT_PRIRAVO_DOC_DEVICE_SERIALNUMBER, new DerUtf8String(serialNumber));

        internal static Attribute WrapDeviceName(string deviceName) => Wrap(OidList.DOT_PRIRAVO_DOC_DEVICE_NAME, new DerUtf8String(deviceName));

        internal static Attribute WrapDeviceFirmwareVersion(string firmwareVersion) => Wrap(OidList.DOT_PRIRAVO_DOC_DEVICE_FIRMWAREVERSION, new DerUtf8String(firmwareVersion));

        internal static Attribute WrapDriverCertificate(byte[] driverCertificate) => Wrap(OidList.DOT_PRIRAVO_DOC_DRIVER_CERTIFICATE, new DerOctetString(driverCertificate));

        /// <summary>
        /// The digest that the signer signs: over the DER encoding of the attribute SET (RFC 5652
        /// 5.4). A hash other than SHA-256, SHA-384 or SHA-512 gives null. A new hash instance
        /// each time, as Digester's shared ones are not safe across threads.
        /// </summary>
        internal static byte[]? ComputeSignedAttributesDigest(Attributes signedAttributes, HashAlgorithmName hashAlgorithmName)
        {
            if (HashAlgorithmNameToOid.Convert(hashAlgorithmName) == null) return null;
            using var hash = HashAlgorithm.Create(hashAlgorithmName.Name);
            return hash.ComputeHash(signedAttributes.ToAsn1Object().GetEncoded(Asn1Encodable.Der));
        }

        private static Attribute Wrap(string oid, Asn1Encodable value) => new Attribute(new DerObjectIdentifier(oid), new DerSet(value));

        private static byte[] Zip(string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            var output = new MemoryStream();
            using (var zip = new GZipStream(output, CompressionMode.Compress))
            {
                zip.Write(bytes, 0, bytes.Length);
            }
            return output.ToArray();
        }
    }
}
