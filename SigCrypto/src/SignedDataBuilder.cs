/*
 * Assembles a CMS SignedData for a single signer from the signer's digest algorithm, the signer
 * certificate, an empty CRL set and one SignerInfo; the encapsulated content has the Pkcs7IdData
 * type and no content, so the signed data is detached.
 */
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.Operators;

namespace Sig.Crypto
{
    internal class SignedDataBuilder
    {
        internal static SignedData Build(X509Certificate signerCert, SignerInfo signer)
        {
            var digestAlgoIdentifiers = new DerSet(signer.DigestAlgorithm);
            var encapContentInfo = new ContentInfo(BouncyOidList.Pkcs7IdData(), null);
            var certificates = new DerSet(signerCert.CertificateStructure);
            var crls = new DerSet();
            var signerInfos = new DerSet(signer);
            return new SignedData(digestAlgoIdentifiers, encapContentInfo, certificates, crls, signerInfos);
        }
    }
}
