/*
 * Maps SHA-256, SHA-384 and SHA-512 to their NIST hash OID strings from OidList and returns null
 * for any other algorithm.
 */
namespace Sig.Crypto
{
    using System;
    using System.Security.Cryptography;

    public class HashAlgorithmNameToOid
    {
        public static string Convert(HashAlgorithmName hashAlgorithmName)
        {
            if (hashAlgorithmName == HashAlgorithmName.SHA256) return OidList.DOT_NISTALGO_HASHALGS_SHA256;
            if (hashAlgorithmName == HashAlgorithmName.SHA384) return OidList.DOT_NISTALGO_HASHALGS_SHA384;
            if (hashAlgorithmName == HashAlgorithmName.SHA512) return OidList.DOT_NISTALGO_HASHALGS_SHA512;
            return null;
        }

    }
}
