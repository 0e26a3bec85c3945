/*
 * Extension helpers that Signature uses to read signed attributes from signers, pull out PKCS#9
 * messageDigest values and compare them with an expected digest.
 */
namespace Sig.Crypto
{
    using System.Linq;
    using System.Security.Cryptography;
    using System.Security.Cryptography.Pkcs;
    using System.Collections.Generic;

    internal static class SignatureEx
    {
        internal static bool CheckSignedAttributeMessageDigest(this SignerInfo signer, byte[] messageDigest)
            => signer.HasSignedAttributes() && GetMessageDigests(signer.GetSignedAttributes()).SequenceEqual(messageDigest);

        internal static bool SequenceEqual(this IEnumerable<Pkcs9MessageDigest> digests, byte[] equalDigest)
        {
            var digestList = digests.ToList();
            // An empty list fails, so a missing messageDigest attribute counts as a mismatch. When
            // several digests are present, every one must equal the expected bytes.
            return digestList.Count > 0 && digestList.All(digest => digest.MessageDigest.SequenceEqual(equalDigest));
        }

        internal static bool HasSignedAttributes(this SignerInfo signer)
            => 0 < signer.SignedAttributes.Count;

        internal static IEnumerable<CryptographicAttributeObject> GetSignedAttributes(this SignerInfo signerInfo)
            => signerInfo.SignedAttributes.Cast<CryptographicAttributeObject>();

        internal static IEnumerable<Pkcs9MessageDigest> GetMessageDigests(this IEnumerable<CryptographicAttributeObject> signedAttributes)
            => signedAttributes
                .Where(attribute => attribute.Oid.Value.Equals(OidList.MessageDigest))
                .Cast<CryptographicAttributeObject>().SelectMany(cryptAttributeObj => cryptAttributeObj.Values.Cast<AsnEncodedData>())
                .Where(attribute => attribute is Pkcs9MessageDigest).Cast<Pkcs9MessageDigest>();

        /// <summary>
        /// Returns true as soon as any signer carries at least one signed attribute, and false when
        /// there are no signers.
        /// </summary>
        internal static bool HasSignedAttributes(this SignedCms signedCms)
        {
            var enumerator = signedCms.SignerInfos.GetEnumerator();
            while (enumerator.MoveNext())
            {
                if (enumerator.Current.HasSignedAttributes())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
