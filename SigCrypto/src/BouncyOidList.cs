using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace Sig.Crypto
{
    /// <summary>
    /// BouncyCastle forms of the identifiers in OidList; a hash other than SHA-256, SHA-384 or
    /// SHA-512 gives null.
    /// </summary>
    internal static class BouncyOidList
    {
        /// <summary>
        /// The SHA-2 digest identifiers carry no parameters (RFC 5754).
        /// </summary>
        internal static AlgorithmIdentifier? ToDigestAlgoId(HashAlgorithmName hashAlgorithmName)
        {
            var oid = HashAlgorithmNameToOid.Convert(hashAlgorithmName);
            return oid == null ? null : new AlgorithmIdentifier(new DerObjectIdentifier(oid));
        }

        /// <summary>
        /// The sha*WithRSAEncryption identifiers carry NULL parameters (RFC 4055).
        /// </summary>
        internal static AlgorithmIdentifier? ToSignAlgoId(HashAlgorithmName hashAlgorithmName)
        {
            string? oid = null;
            if (hashAlgorithmName == HashAlgorithmName.SHA256) oid = OidList.DOT_PKCS_1_SHA256_WITH_RSA_ENCRYPTION;
            if (hashAlgorithmName == HashAlgorithmName.SHA384) oid = OidList.DOT_PKCS_1_SHA384_WITH_RSA_ENCRYPTION;
            if (hashAlgorithmName == HashAlgorithmName.SHA512) oid = OidList.DOT_PKCS_1_SHA512_WITH_RSA_ENCRYPTION;
            return oid == null ? null : new AlgorithmIdentifier(new DerObjectIdentifier(oid), DerNull.Instance);
        }

        internal static DerObjectIdentifier Pkcs7IdData() => new DerObjectIdentifier(OidList.DOT_PKCS_7_ID_DATA);
    }
}
