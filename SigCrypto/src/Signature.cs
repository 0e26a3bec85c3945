/*
 * Pairs a decoded SignedCms with a message digest computed outside this class. IsValid checks each
 * signer's RSA PKCS#1 v1.5 signature. IsTrusted checks each signer certificate with
 * Certificates.Verify against the certificates embedded in the CMS. Both are recomputed on every
 * property read, and both print their result to the console. Both return false when there are no
 * signers or when any signer lacks a certificate.
 */
namespace Sig.Crypto
{
    using System;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Pkcs;
    using System.Security.Cryptography.X509Certificates;

    using Org.BouncyCastle.Asn1;


    /// <summary>
    /// validate both contents and signed attributes. see: https://security.stackexchange.com/questions/136191/verifying-authenticator-signature-on-an-x509-cert
    /// check details;
    /// http://blog.nimbleuser.com/2007-09/network-information-security-cryptography-for-net-applications-digital-signatures-cms.html
    /// https://docs.microsoft.com/en-us/dotnet/api/system.security.cryptography.pkcs.signedcms?view=netframework-4.7.2#System_Security_Cryptography_Pkcs_SignedCms_CheckSignature_System_Security_Cryptography_X509Certificates_X509Certificate2Collection_System_Boolean_
    /// https://source.bouncycastle.org/java/org/bouncycastle/cms/CMSSignedData.html#verifySignatures(org.bouncycastle.cms.SignerInformationVerifier)
    /// https://www.cryptosys.net/pki/rsaCmsBasics.html#:~:text=CMS%20files.-,Verifying%20a%20CMS%20signature,without%20its%20external%20message%20file.
    /// https://pkijs.org/examples/CMSVerify_example.html
    /// </summary>
    public class Signature : ISignature
    {
        public byte[] MessageDigest { get { return this.messageDigest; } }
        public SignedCms SignedCms { get; private set; }

        private readonly byte[] messageDigest;

        /// <param name="signedCms">CMS/PKCS-7の構造体 </param>
        /// <param name="messageDigest">ハッシュ値</param>
        private Signature(SignedCms signedCms, byte[] messageDigest)
        {
            this.SignedCms = signedCms;
            this.messageDigest = messageDigest;
        }

        /// <summary>
        /// A null argument gives a null result rather than an exception, so callers must check what
        /// comes back.
        /// </summary>
        public static Signature Of(SignedCms signedCms, byte[] messageDigest)
        {
            if (signedCms == null || messageDigest == null) return null;
            return new Signature(signedCms, messageDigest);
        }

        public bool IsValid { get { return this.CheckValid(); } }
        public bool IsTrusted { get { return this.CheckTrust(); } }


        private bool CheckValid()
        {
            if (this.SignedCms.SignerInfos.Count == 0) return false;

            var isValid = true;
            // iterate through signers list and verify each one
            var e = this.SignedCms.SignerInfos.GetEnumerator();
            // The index lets the matching BouncyCastle SignerInfo be fetched. This relies on both
            // decodings listing signers in the same order.
            var signerIndex = -1;
            while (e.MoveNext())
            {
                var signer = e.Current;
                signerIndex++;
                if (signer.Certificate != null)
                {
                    var rsa = signer.Certificate.GetRSAPublicKey();
                    // A non-RSA signer key makes the result false, but the loop continues through
                    // the remaining signers.
                    if (rsa == null) { isValid = false; continue; }
                    var signature = signer.GetSignature();

                    var name = OidToHashAlgorithmName.Convert(signer.DigestAlgorithm);

                    // An unsupported digest algorithm ends the whole check at once with false.
                    if (name == null) return false;

                    // Without signed attributes, the signature is checked directly against
                    // MessageDigest with VerifyHash, so that digest must have been made with the
                    // signer's own algorithm.
                    if (signer.HasSignedAttributes())
                    {
                        // The signature covers the DER encoding of the signed attributes, not the
                        // content. Each signer is checked against its own signed attributes.
                        var data = new DerOctetString(Org.BouncyCastle.Asn1.Cms.SignerInfo.GetInstance(CmsHelper.ToSignedData(this.SignedCms).SignerInfos[signerIndex]).AuthenticatedAttributes).GetOctets();
                        // The attribute set is DER-encoded with the SET tag, not the implicit tag
                        // it carries inside SignerInfo, as CMS requires for signature input. The
                        // whole SignedCms is re-encoded and re-parsed once for each such signer.
                        isValid &= rsa.VerifyData(data, signature, (HashAlgorithmName)name, RSASignaturePadding.Pkcs1);
                        // This binds the signed attributes to the content: the messageDigest
                        // attribute must equal the supplied digest.
                        isValid &= signer.CheckSignedAttributeMessageDigest(this.MessageDigest);
                    }
                    else isValid &= rsa.VerifyHash(this.MessageDigest, signature, (HashAlgorithmName)name, RSASignaturePadding.Pkcs1);
                }
                else isValid = false;
            }

            System.Console.WriteLine($"valid = {isValid}");
            return isValid;
        }

        private bool CheckTrust()
        {
            // SignedCms builtInCertificates
            var certs = this.SignedCms.Certificates;
            // Each signer certificate is verified with the CMS's embedded certificates passed in
            // as the collection.
            var isTrusted = new Func<X509Certificate2, bool>((cert) =>
            {
                return Certificates.Verify(cert, certs);
            });
            
            // An empty signer list is reported as untrusted rather than as trusted by default.
            if (this.SignedCms.SignerInfos.Count == 0) return false;

            var trusted = true;
            var e = this.SignedCms.SignerInfos.GetEnumerator();
            while (e.MoveNext())
            {
                var signer = e.Current;
                if (signer.Certificate != null)
                {
                    var cert = signer.Certificate;
                    trusted &= isTrusted(cert);
                }
                else trusted = false;
            }


            System.Console.WriteLine($"trusted = {trusted}");
            return trusted;
        }

    }
}
