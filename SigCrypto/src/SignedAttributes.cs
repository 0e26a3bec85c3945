/*
 * Collects CMS signed attributes in one mutable ASN.1 vector: it starts from a vector that
 * AttributesHelper builds from the content digest, Add methods append biometric, notary and device
 * attributes, and Get or GetMessageDigest turn the current vector into Attributes. Because the
 * digest reflects whatever has been added so far, every Add must happen before GetMessageDigest is
 * used for signing and before the object goes to SignerInfoBuilder. Null reference arguments are
 * logged and skipped rather than thrown.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using NLog;

namespace Sig.Crypto
{
    public class SignedAttributes
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Shared by every Add method and by each snapshot; items are appended in call order and
        /// repeats are not merged, so calling an Add twice stores that attribute twice.
        /// </summary>
        private Asn1EncodableVector signedAttributesVector;

        /// <summary>
        /// Each call wraps the vector anew, so a call made after further Adds includes them.
        /// </summary>
        public Attributes Get() => new Attributes(signedAttributesVector);

        private SignedAttributes(Asn1EncodableVector signedAttributesVector) => this.signedAttributesVector = signedAttributesVector;

        /// <summary>
        /// Throws on a null digest; the public Of factory filters null before reaching here.
        /// </summary>
        private SignedAttributes(byte[] contentDigest)
        {
            if (contentDigest == null)
            {
                throw new ArgumentNullException("The content digest is required.");
            }
            this.signedAttributesVector = AttributesHelper.BuildSignedAttributesVector(contentDigest);
        }

        /// <summary>
        /// Returns null instead of throwing for a null digest, so callers must check the result.
        /// </summary>
        public static SignedAttributes Of(byte[] contentDigest)
        {
            if (contentDigest == null)
            {
                return null;
            }
            else
            {
                return new SignedAttributes(contentDigest);
            }
        }

        /// <summary>
        /// For testing.
        /// </summary>
        [Obsolete("For testing.")]
        public static SignedAttributes Of(Attributes attributes) => new SignedAttributes(ToAsn1EncodableVector(attributes));

        /// <summary>
        /// Appends three attributes together (preliminary hash, encrypted key, text) or none when
        /// any argument is null; that case is logged as an error, unlike the notary and device
        /// setters, which log warnings.
        /// </summary>
        public void AddBioText(byte[] preliminaryDocHash, byte[] encryptedAesKey, string bioText)
        {
            if (preliminaryDocHash == null || encryptedAesKey == null || bioText == null)
            {
                logger.Error("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapContentDigest(preliminaryDocHash));
            signedAttributesVector.Add(AttributesHelper.WrapBioKey(encryptedAesKey));
            signedAttributesVector.Add(AttributesHelper.WrapBioText(bioText));
        }

        /// <summary>
        /// Same all-or-nothing rule as AddBioText, with the text stored through the zipped wrapper.
        /// </summary>
        public void AddBioTextZipped(byte[] preliminaryDocHash, byte[] encryptedAesKey, string bioText)
        {
            if (preliminaryDocHash == null || encryptedAesKey == null || bioText == null)
            {
                logger.Error("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapContentDigest(preliminaryDocHash));
            signedAttributesVector.Add(AttributesHelper.WrapBioKey(encryptedAesKey));
            signedAttributesVector.Add(AttributesHelper.WrapBioTextZipped(bioText));
        }

        /// <summary>
        /// Same all-or-nothing rule, with the raw bioBlocks bytes as the third attribute.
        /// </summary>
        public void AddBioBlocks(byte[] preliminaryDocHash, byte[] encryptedAesKey, byte[] bioBlocks)
        {
            if (preliminaryDocHash == null || encryptedAesKey == null || bioBlocks == null)
            {
                logger.Error("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapContentDigest(preliminaryDocHash));
            signedAttributesVector.Add(AttributesHelper.WrapBioKey(encryptedAesKey));
            signedAttributesVector.Add(AttributesHelper.WrapBioBlocks(bioBlocks));
        }

        public void AddNotaryCert(X509Certificate2 notaryCert)
        {
            if (notaryCert == null)
            {
                logger.Warn("Null argument.");
                return;
            }
            this.signedAttributesVector.Add(AttributesHelper.WrapNotaryCert(notaryCert));
        }

        public void AddNotaryKey(byte[] notaryKey)
        {
            if (notaryKey == null)
            {
                logger.Warn("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapNotaryKey(notaryKey));
        }

        public void AddNotaryInfo(string notaryInfo)
        {
            if (notaryInfo == null)
            {
                logger.Warn("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapNotaryInfo(notaryInfo));
        }

        /// <summary>
        /// Value-type arguments need no null check here or in AddDeviceTime; each call appends.
        /// </summary>
        public void AddOpenState(int openState) => signedAttributesVector.Add(AttributesHelper.WrapOpenState(openState));

        public void AddDeviceTime(DateTime time) => signedAttributesVector.Add(AttributesHelper.WrapDeviceTime(time));

        public void AddDeviceSerialNumber(string serialNumber)
        {
            if (serialNumber == null)
            {
                logger.Warn("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapDeviceSerialNumber(serialNumber));
        }

        public void AddDeviceName(string deviceName)
        {
            if (deviceName == null)
            {
                logger.Warn("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapDeviceName(deviceName));
        }

        public void AddFirmwareVersion(string firmwareVersion)
        {
            if (firmwareVersion == null)
            {
                logger.Warn("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapDeviceFirmwareVersion(firmwareVersion));
        }

        public void AddDriverCertificate(byte[] driverCertificate)
        {
            if (driverCertificate == null)
            {
                logger.Warn("Null argument.");
                return;
            }
            signedAttributesVector.Add(AttributesHelper.WrapDriverCertificate(driverCertificate));
        }

        /// <summary>
        /// The digest covers only the attributes present now; a later Add changes it, and a
        /// signature made earlier no longer matches.
        /// </summary>
        public byte[] GetMessageDigest(HashAlgorithmName hashAlgorithmName) => AttributesHelper.ComputeSignedAttributesDigest(new Attributes(this.signedAttributesVector), hashAlgorithmName);

        /// <summary>
        /// Copies each attribute in order into a fresh vector, so Adds on the new object append
        /// after the existing attributes.
        /// </summary>
        private static Asn1EncodableVector ToAsn1EncodableVector(Attributes attributes) =>
            attributes.GetAttributes().AsEnumerable().Aggregate(
                new Asn1EncodableVector(),
                (vector, attr) =>
                {
                    vector.Add(attr);
                    return vector;
                });

        /// <summary>
        /// Lets a SignedAttributes be passed where Attributes is expected; a null instance fails
        /// here because Get is called on it.
        /// </summary>
        public static implicit operator Attributes(SignedAttributes signedAttributes) => signedAttributes.Get();
    }
}
