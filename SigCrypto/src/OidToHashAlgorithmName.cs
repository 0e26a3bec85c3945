/*
 * Maps a NIST hash OID, given as an Oid or as text, back to SHA-256, SHA-384 or SHA-512. Any other
 * value, including a null string, yields null.
 */
namespace Sig.Crypto
{

    using System.Security.Cryptography;

    public class OidToHashAlgorithmName
    {
        public static HashAlgorithmName? Convert(Oid oid)
        {
            // Reads oid.Value directly, so a null Oid throws rather than returning null.
            return Convert(oid.Value);
        }

        public static HashAlgorithmName? Convert(string oid)
        {
            if (OidList.DOT_NISTALGO_HASHALGS_SHA256 == oid) return HashAlgorithmName.SHA256;
            if (OidList.DOT_NISTALGO_HASHALGS_SHA384 == oid) return HashAlgorithmName.SHA384;
            if (OidList.DOT_NISTALGO_HASHALGS_SHA512 == oid) return HashAlgorithmName.SHA512;
            return null;
        }

    }
}
