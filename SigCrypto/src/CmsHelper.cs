/*
 * Converts between the .NET SignedCms type and BouncyCastle's ASN.1 SignedData by encoding one and
 * parsing the bytes as the other. It also assembles a signed CMS from a certificate, a hash name,
 * signed attributes and an RSA signature computed elsewhere. Build runs the certificate through
 * BouncyHelper, SignerInfoBuilder and SignedDataBuilder in that order. It then wraps the result in
 * a ContentInfo and decodes it back into a SignedCms. If either builder returns null, Build
 * returns null.
 */
using BouncyCastle = Org.BouncyCastle;

namespace Sig.Crypto
{
    using System.IO;

    using System.Security.Cryptography;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;

    using BouncyCastle.Asn1;

    using BouncyCastle.Asn1.Cms;

    public class CmsHelper
    {

        /// <summary>
        /// The encoded SignedCms is a ContentInfo, so the single object read from the stream is
        /// unwrapped to its content before being read as SignedData.
        /// </summary>
        internal static BouncyCastle.Asn1.Cms.SignedData ToSignedData(SignedCms cmsSignedData)
        {
            var encoded = cmsSignedData.Encode();
            var stream = new MemoryStream(encoded);
            var asin = new Asn1InputStream(stream);
            return BouncyCastle.Asn1.Cms.SignedData.GetInstance(BouncyCastle.Asn1.Cms.ContentInfo.GetInstance(asin.ReadObject()).Content.ToAsn1Object());
        }

        internal static SignedCms ToSignedCms(BouncyCastle.Asn1.Cms.SignedData signedData)
        {
            // SignedCms.Decode expects a complete ContentInfo, not bare SignedData, so the
            // structure is wrapped first and then DER-encoded.
            return DecodeSignedCms(WrapSignedData(signedData).GetDerEncoded());
        }

        public static BouncyCastle.Asn1.Cms.SignerInfo GetFirstSignerInfo(SignedCms cmsSignedData)
        {
            // Takes element 0 of the SignerInfos set, so a CMS with no signers throws here instead
            // of returning null.
            var x = Asn1Set.GetInstance(ToSignedData(cmsSignedData).SignerInfos.ToAsn1Object()).ToArray()[0];
            return BouncyCastle.Asn1.Cms.SignerInfo.GetInstance(x);
        }

        public static SignedCms Build(X509Certificate2 signerCert, HashAlgorithmName hashAlgorithmName, SignedAttributes signedAttributes, byte[] rsaSignature)
        {
            var Bouncy_Certificate = BouncyHelper.ToBouncyCert(signerCert);

            var maybeSignerInfo = SignerInfoBuilder.MaybeBuild(Bouncy_Certificate, hashAlgorithmName, signedAttributes, rsaSignature);
            if (maybeSignerInfo == null) return null;

            var maybeSignedInfo = SignedDataBuilder.Build(Bouncy_Certificate, maybeSignerInfo);
            if (maybeSignedInfo == null) return null;
            
            return ToSignedCms(maybeSignedInfo);
        }

        private static BouncyCastle.Asn1.Cms.ContentInfo WrapSignedData(BouncyCastle.Asn1.Cms.SignedData signedData)
        {
            return new BouncyCastle.Asn1.Cms.ContentInfo(CmsObjectIdentifiers.SignedData, signedData);
        }

        public static SignedCms DecodeSignedCms(byte[] CmsSignedData)
        {
            // Decode throws on malformed bytes, so this method never returns null.
            var cms = new SignedCms();
            cms.Decode(CmsSignedData);
            return cms;
        }

    }
}
