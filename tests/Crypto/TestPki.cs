using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Sig.Crypto;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509V3CertificateGenerator = Org.BouncyCastle.X509.X509V3CertificateGenerator;

namespace Sig.Tests.Crypto
{
    /// <summary>
    /// Keys, certificates and signatures that the crypto tests make for themselves.
    /// </summary>
    internal static class TestPki
    {
        private static readonly SecureRandom random = new SecureRandom();

        internal static AsymmetricCipherKeyPair NewKeys()
        {
            var generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, 2048));
            return generator.GenerateKeyPair();
        }

        /// <summary>
        /// A CA root when issuer is null (signed with its own key), else an end certificate.
        /// </summary>
        internal static X509Certificate NewCertificate(string subject, AsymmetricKeyParameter publicKey, X509Certificate? issuer, AsymmetricKeyParameter issuerKey)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            generator.SetIssuerDN(issuer?.SubjectDN ?? new X509Name(subject));
            generator.SetSubjectDN(new X509Name(subject));
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            generator.SetNotAfter(DateTime.UtcNow.AddDays(30));
            generator.SetPublicKey(publicKey);
            generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(issuer == null));
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", issuerKey, random));
        }

        internal static byte[] Sha256(byte[] data)
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(data);
        }

        /// <summary>
        /// A detached signature over content through Sig.Crypto's builders, with the pad's signed attributes.
        /// </summary>
        internal static SignedCms Sign(byte[] content, X509Certificate signer, AsymmetricKeyParameter signerKey)
        {
            var signerCertificate = new X509Certificate2(signer.GetEncoded());
            var attributes = SignedAttributes.Of(Sha256(content));
            attributes.AddBioBlocks(Sha256(Sha256(content)), new byte[32], new byte[48]);
            attributes.AddNotaryCert(signerCertificate);
            attributes.AddNotaryKey(new byte[] { 1, 2, 3 });
            attributes.AddNotaryInfo("notary");
            attributes.AddOpenState(1);
            attributes.AddDeviceTime(DateTime.Now);
            attributes.AddDeviceSerialNumber("0001");
            attributes.AddDeviceName("pad");
            attributes.AddFirmwareVersion("1.0");
            attributes.AddDriverCertificate(new byte[] { 4, 5 });
            using var rsa = RSA.Create();
            rsa.ImportParameters(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)signerKey));
            var signature = rsa.SignHash(attributes.GetMessageDigest(HashAlgorithmName.SHA256), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return CmsHelper.Build(signerCertificate, HashAlgorithmName.SHA256, attributes, signature);
        }
    }
}
