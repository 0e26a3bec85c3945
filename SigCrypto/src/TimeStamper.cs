/*
 * Adds an RFC 3161 signature timestamp to the first SignerInfo of a CMS SignedData. Stamp hashes
 * that signer's signature value, asks a TSA through TsaClient and rebuilds the SignerInfo with the
 * token as an unsigned attribute; StampFirstSignerInfo places the result in a new SignedData, and
 * the public methods convert from and to SignedCms through CmsHelper. An unsupported hash or a
 * failed request yields null rather than an exception.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Threading.Tasks;
using Attribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;

namespace Sig.Crypto
{
    public class TimeStamper
    {
        internal static async Task<SignerInfo> Stamp(SignerInfo firstSignerInfo, HashAlgorithmName digestAlgo, string TSA_address = null)
        {
            var unsignedAttributes = firstSignerInfo.UnauthenticatedAttributes;
            var hashAlgo = Digester.Get(digestAlgo);
            if (hashAlgo == null)
            {
                return null;
            }
            // The timestamp covers the hash of the signature value octets, not of the document, as
            // a signature timestamp requires.
            var digest = hashAlgo.ComputeHash(firstSignerInfo.EncryptedDigest.GetOctets());
            // A built-in default TSA address is used when none is passed.
            if (TSA_address == null)
            {
                TSA_address = "http://tsa.example:88/tsa/";
            }
            (var TS_response, _) = await TsaClient.RequestAsync(TSA_address, digestAlgo, digest).ConfigureAwait(false);
            // Any TsaClient failure arrives as a null response, and its exception is dropped here,
            // so the caller sees only null.
            if (TS_response == null || TS_response.TimeStampToken == null)
            {
                return null;
            }
            // The token is re-parsed from its DER encoding and wrapped in a one-element set, the
            // value form of a CMS attribute.
            var sigTSTokenAttr = new Attribute(PkcsObjectIdentifiers.IdAASignatureTimeStampToken, new DerSet(Asn1Object.FromByteArray(TS_response.TimeStampToken.GetEncoded())));
            var attributes = new Asn1EncodableVector(new Asn1Encodable[] { sigTSTokenAttr });
            // The new token goes first and existing unsigned attributes follow, so stamping twice
            // keeps both tokens.
            if (unsignedAttributes != null)
            {
                attributes.Add(unsignedAttributes.ToArray());
            }
            var unauthenticatedAttributes = new DerSet(attributes);
            // All signed fields are copied unchanged; unsigned attributes lie outside the
            // signature, so it still verifies.
            return new SignerInfo(firstSignerInfo.SignerID, firstSignerInfo.DigestAlgorithm, firstSignerInfo.AuthenticatedAttributes, firstSignerInfo.DigestEncryptionAlgorithm, firstSignerInfo.EncryptedDigest, unauthenticatedAttributes);
        }

        internal static async Task<SignedData> StampFirstSignerInfo(SignedData signedData, HashAlgorithmName digestAlgo, string TSA_address = null)
        {
            // Only the first signer is stamped, and an empty signer set throws here.
            var signerInfo = await Stamp(SignerInfo.GetInstance(signedData.SignerInfos.ToArray()[0]), digestAlgo, TSA_address);
            if (signerInfo == null)
            {
                return null;
            }
            // The new signer set holds only the stamped signer, so any further signers of the
            // input are left out.
            return new SignedData(signedData.DigestAlgorithms, signedData.EncapContentInfo, signedData.Certificates, signedData.CRLs, new DerSet(signerInfo));
        }

        [System.Obsolete("Use StampFirstSignerInfoAsync.")]
        public static SignedCms StampFirstSignerInfo(SignedCms cmsSignedData, HashAlgorithmName digestAlgo, string TSA_address = null)
        {
            // Blocks the calling thread on the async work; failures surface wrapped in an
            // AggregateException from Result.
            var task = Task.Run(() => TimeStamper.StampFirstSignerInfo(CmsHelper.ToSignedData(cmsSignedData), digestAlgo, TSA_address));
            var signedData = task.Result;
            if (signedData == null)
            {
                return null;
            }
            return CmsHelper.ToSignedCms(signedData);
        }

        public static async Task<SignedCms> StampFirstSignerInfoAsync(SignedCms cmsSignedData, HashAlgorithmName digestAlgo, string TSA_address = null)
        {
            var signedData = await TimeStamper.StampFirstSignerInfo(CmsHelper.ToSignedData(cmsSignedData), digestAlgo, TSA_address);
            if (signedData == null)
            {
                return null;
            }
            return CmsHelper.ToSignedCms(signedData);
        }
    }
}
