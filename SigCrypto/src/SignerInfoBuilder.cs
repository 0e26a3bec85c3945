/*
 * Builds CMS SignerInfo structures from a signer certificate, a hash choice, the signed attributes
 * and a signature value computed elsewhere. MaybeBuild maps the hash algorithm name to digest and
 * signature algorithm identifiers, identifies the signer by issuer and serial number, and leaves
 * the unsigned attributes empty so TimeStamper can add a timestamp later. Both MaybeBuild
 * overloads take the same path and differ only in certificate type.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto.Operators;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Sig.Crypto
{
    internal class SignerInfoBuilder
    {
        /// <summary>
        /// Identifies the signer by issuer name plus serial number, the IssuerAndSerialNumber
        /// choice, not by subject key identifier.
        /// </summary>
        internal static SignerIdentifier CreateSignerIdentifier(X509Certificate signerCert)
        {
            var issuer = signerCert.IssuerDN;
            var serial = new DerInteger(signerCert.SerialNumber);
            return new SignerIdentifier(new IssuerAndSerialNumber(issuer, serial));
        }

        /// <summary>
        /// Converts the platform certificate to the BouncyCastle type, then follows the overload
        /// above.
        /// </summary>
        public static SignerIdentifier CreateSignerIdentifier(X509Certificate2 signerCert) => CreateSignerIdentifier(BouncyHelper.ToBouncyCert(signerCert));

        internal static SignerInfo Build(SignerIdentifier signerIdentifier, AlgorithmIdentifier digestAlgoId, Attributes signedAttributes, AlgorithmIdentifier signAlgoId, byte[] rsaSignature)
        {

            // The signature bytes are stored unchanged and are not checked against the signed
            // attributes here.
            var encryptedDigest = new DerOctetString(rsaSignature);
            // An empty but present unsigned attribute set; TimeStamper reads it and adds its
            // token.
            var unsignedAttributes = new Attributes(new Asn1EncodableVector());
            return new SignerInfo(signerIdentifier, digestAlgoId, signedAttributes, signAlgoId, encryptedDigest, unsignedAttributes);
        }

        internal static SignerInfo Build(X509Certificate signerCert, AlgorithmIdentifier digestAlgorithm, Attributes signedAttributes, AlgorithmIdentifier signAlgorithm, byte[] rsaSignature)
            => Build(
                CreateSignerIdentifier(signerCert),
                digestAlgorithm,
                signedAttributes,
                signAlgorithm,
                rsaSignature);

        public static SignerInfo MaybeBuild(X509Certificate bouncySignerCert, HashAlgorithmName hashAlgorithmName, SignedAttributes signedAttributes, byte[] rsaSignature)
        {
            var digestAlgorithm = BouncyOidList.ToDigestAlgoId(hashAlgorithmName);
            // Returns null when the hash name maps to no digest identifier, and below when it maps
            // to no signature identifier; callers must check.
            if (digestAlgorithm == null)
            {
                return null;
            }
            var signAlgorithm = BouncyOidList.ToSignAlgoId(hashAlgorithmName);
            if (signAlgorithm == null)
            {
                return null;
            }
            // signedAttributes is read through Get, so a null argument throws, and its contents at
            // this moment go into the SignerInfo.
            return Build(
                CreateSignerIdentifier(bouncySignerCert),
                digestAlgorithm,
                signedAttributes.Get(),
                signAlgorithm,
                rsaSignature);
        }

        public static SignerInfo MaybeBuild(X509Certificate2 signerCert, HashAlgorithmName hashAlgorithmName, SignedAttributes signedAttributes, byte[] rsaSignature)
        {
            var digestAlgorithm = BouncyOidList.ToDigestAlgoId(hashAlgorithmName);
            if (digestAlgorithm == null)
            {
                return null;
            }
            var signAlgorithm = BouncyOidList.ToSignAlgoId(hashAlgorithmName);
            if (signAlgorithm == null)
            {
                return null;
            }
            return Build(
                CreateSignerIdentifier(signerCert),
                digestAlgorithm,
                signedAttributes.Get(),
                signAlgorithm,
                rsaSignature);
        }
    }
}
