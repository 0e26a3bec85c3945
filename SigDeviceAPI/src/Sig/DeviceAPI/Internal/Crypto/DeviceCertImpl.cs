using Sig.DeviceAPI.Internal.Crypto;
using Org.BouncyCastle.Security;
using NLog;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Sig.CryptoLibrary;

namespace Sig.DeviceAPI.Internal.Crypto;

/// <summary>
/// An internal file representing a xml device certificate. 
/// </summary>
internal class DeviceCertImpl : DriverCertificate {

    /// <summary>
    /// Logger.
    /// </summary>
    Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Xml parser.
    /// </summary>
    DriverCertParser parser;

    /// <summary>
    /// The pad´s certificate.
    /// </summary>
    internal X509Certificate2 certificate;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="parser">Xml parser implementation.</param>
    public DeviceCertImpl(DriverCertParser parser) {
        // The parser is stored before the checks below, because CheckSignature reads its signature
        // and hashed data.
        this.parser = parser;
        // Throws if the certificate text is empty or not valid DER, so a malformed license fails
        // at construction rather than as Valid false.
        certificate = new X509Certificate2(parser.Certificate);
        // Valid only says the license fields were signed by this certificate's key; it says
        // nothing about who issued the certificate.
        this.Valid = CheckSignature();
        // Trusted is computed independently of Valid, so callers must check both flags.
        this.Trusted = VerifyWithX509Chain(certificate);
    }

    /// <inheritdoc/>
    public string ApplicationName => parser.ApplicationName;

    /// <inheritdoc/>
    public string CompanyName => parser.CompanyName;

    /// <inheritdoc/>
    public string CompanyAddress => parser.CompanyAddress;

    /// <inheritdoc/>
    public string CompanyEmail => parser.CompanyEmail;

    /// <inheritdoc/>
    public string ExpiryDate => parser.ExpiryDate;

    /// <inheritdoc/>
    public bool Expired => this.NotAfter < DateTime.Now || DateTime.Now <= this.NotBefore;

    /// <inheritdoc/>
    public DateTime NotBefore => certificate.NotBefore;

    /// <inheritdoc/>
    public DateTime NotAfter => certificate.NotAfter;   

    /// <inheritdoc/>
    public bool Trusted { get; internal set; }

    /// <inheritdoc/>
    public bool Valid { get; internal set; }

    /// <summary>
    /// Gets the allowed pad or pen devices from the license.
    /// </summary>
    public IEnumerable<string> AllowedDevices {
        get {
            // An empty AllowedDevices string yields one empty entry, not an empty list, and
            // repeated commas also produce empty entries.
            var devices = parser.AllowedDevices.Split(new[] { ',' }, StringSplitOptions.None).ToList();
            for( int i = 0; i < devices.Count; i++ ) {
                // Entries are trimmed so "A, B" matches device names "A" and "B".
                devices[i] = devices[i].Trim();
            }
            return devices;
        }
    }


    /// <summary>
    /// Checks whether the signature and dataForHash belongs together. 
    /// </summary>
    /// <returns></returns>
    bool CheckSignature() {
        // Verify the PKCS#1 v1.5 SHA256 signature over the dataForHash
        using RSA? publicKey = certificate.GetRSAPublicKey();
        // A certificate without an RSA key counts as an invalid signature rather than throwing.
        if( publicKey == null ) {
            return false;
        }
        byte[] signature = parser.Signature;
        // The bytes must be built exactly as the signer built them; any change to field order,
        // encoding or separators makes every existing license fail.
        byte[] dataForHash = parser.DataForHash.ToArray();

        // If the signature matches the data, return true
        return publicKey.VerifyData(dataForHash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }

    /// <summary>
    /// Verify the certificate with a x509Chain.
    /// </summary>
    /// <param name="derivedCert">Certificate we need to check.</param>
    /// <returns><c>true if the chain is verified</c>,<c>false</c> otherwise.</returns>
    bool VerifyWithX509Chain(X509Certificate2 derivedCert) {
        // Without the root no license can be trusted, so the method returns false rather than
        // falling back to the system store.
        X509Certificate2? publicRoot = CertHelper.GetPublicRootForLicense();
        if( publicRoot == null ) {
            logger.Error("Cannot check the device models license without this certificate.");
            return false;
        }
        using X509Chain x509Chain = new X509Chain();
        // The root goes into the extra store rather than the system trust store, so the chain can
        // be built without installing it.
        x509Chain.ChainPolicy.ExtraStore.Add(publicRoot);
        // Revocation is not checked, so building the chain needs no network access.
        x509Chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        // This flag lets a root that is not in the system store still build; the thumbprint
        // comparison below then decides trust.
        x509Chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

        bool collection = x509Chain.Build(derivedCert);

        // Exactly two elements means the license certificate is signed directly by the root, with
        // no intermediate, and element 1 must be that root.
        return (collection && 2 == x509Chain.ChainElements.Count && x509Chain.ChainElements[1].Certificate.Thumbprint == publicRoot.Thumbprint);
    }

    /// <summary>
    /// Verify the certificate with Bouncy Castle.
    /// </summary>
    /// <param name="derivedCert">Certificate we need to check.</param>
    /// <returns><c>true if the BC was successful</c>,<c>false</c> otherwise.</returns>
    bool VerifyWithBouncyCastle(X509Certificate2 derivedCert) {
        // Same root lookup as VerifyWithX509Chain; returns false if the root is unavailable.
        X509Certificate2? publicRoot = CertHelper.GetPublicRootForLicense();
        if( publicRoot == null ) {
            logger.Error("Cannot check the device models license without this certificate.");
            return false;
        }
        Org.BouncyCastle.X509.X509Certificate bouncyRoot = DotNetUtilities.FromX509Certificate(publicRoot);
        Org.BouncyCastle.X509.X509Certificate bouncyDerivedCert = DotNetUtilities.FromX509Certificate(derivedCert);
        try {
            // Verify throws on a signature mismatch, so any exception is reported as false.
            bouncyDerivedCert.Verify(bouncyRoot.GetPublicKey());
            return true;
        } catch( Exception ) {
            return false;
        }
    }
}
