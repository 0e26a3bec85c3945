/*
 * Wraps a driver certificate read by a DriverCertParser. The constructor builds an
 * X509Certificate2 from the parser's certificate bytes and then runs two checks once, storing
 * their outcomes in Valid and Trusted. Valid comes from recovering the parser's signature with the
 * certificate's RSA public key and comparing it to a SHA-256 hash of the parser's hash data.
 * Trusted comes from building an X.509 chain up to the root certificate from CertHelper. The other
 * properties read through to the parser or the certificate on every access.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using NLog;
using Sig.CryptoLibrary;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Sig.Driver.Crypto
{
    internal class DeviceCertImpl : DriverCertificate
    {
        #region Private Members

        private DriverCertParser parser;

        private NLog.Logger logger = LogManager.GetCurrentClassLogger();

        internal X509Certificate2 certificate;

        #endregion

        #region Constructor

        public DeviceCertImpl(DriverCertParser parser)
        {
            this.parser = parser;

            certificate = new X509Certificate2(parser.Certificate);
            Valid = CheckSignature();
            Trusted = VerifyWithX509Chain(certificate);
        }

        #endregion

        #region IDeviceCert Implementation

        public string ApplicationName => parser.ApplicationName;

        public string CompanyName => parser.CompanyName;

        public string CompanyAddress => parser.CompanyAddress;

        public string CompanyEmail => parser.CompanyEmail;

        public string ExpiryDate => parser.ExpiryDate;

        /// <summary>
        /// Reads the clock on each access; a time equal to NotBefore counts as expired, while a
        /// time equal to NotAfter does not.
        /// </summary>
        public bool Expired => NotAfter < DateTime.Now || DateTime.Now <= NotBefore;

        public DateTime NotBefore => certificate.NotBefore;

        public DateTime NotAfter => certificate.NotAfter;

        public bool Trusted { get; internal set; }

        public bool Valid { get; internal set; }

        public IEnumerable<string> AllowedDevices
        {
            get
            {
                // Splits the comma-separated list and trims each entry, so "PadA, PadB" yields
                // "PadA" and "PadB", with no surrounding spaces.
                var devices = parser.AllowedDevices.Split(',').ToList();
                for(var i = 0; i < devices.Count; i++)
                {
                    devices[i] = devices[i].Trim();
                }
                return devices;
            }
        }
        #endregion

        #region Private Verification

        private bool CheckSignature()
        {
            var publicKeyBouncy = DotNetUtilities.GetRsaPublicKey(RSACertificateExtensions.GetRSAPublicKey(certificate));

            var cipher = new RsaEngine();
            cipher.Init(false, publicKeyBouncy);

            var signature = parser.Signature;

            var decryptedSignature = cipher.ProcessBlock(signature, 0, signature.Length);

            var last32 = new byte[32]; // SHA256 is 256 bit which is 32 Bytes.
            // Copies the trailing 32 bytes of the raw, unpadded RSA result for comparison; a
            // result shorter than 32 bytes makes Array.Copy throw.
            Array.Copy(decryptedSignature, decryptedSignature.Length - 32, last32, 0, 32);

            var sha256 = SHA256.Create();
            var dataForHashArray = parser.DataForHash.ToArray();
            // The hash covers only the name and value pairs the parser collected, in document
            // order, so changing one of those values or their order changes the digest.
            var recalculatedHash = sha256.ComputeHash(dataForHashArray);

            return last32.SequenceEqual(recalculatedHash);
        }

        /// <summary>
        /// Old method used when certificate is contained in license.
        /// </summary>
        /// <returns></returns>
        private bool VerifyWithX509Chain(X509Certificate2 derivedCert)
        {
            var publicRootCert = CertHelper.GetPublicRootForLicense();
            
            if (publicRootCert == null)
            {
                logger.Error("Cannot check the device models license without this certificate.");
                return false;
            }

            // The root goes into ExtraStore rather than a machine store.
            // AllowUnknownCertificateAuthority lets Build succeed although that root is not
            // installed as a trusted authority, and revocation is not consulted.
            using (X509Chain chainX509 = new X509Chain())
            {
                chainX509.ChainPolicy.ExtraStore.Add(publicRootCert);
                chainX509.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chainX509.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;

                var isValid = chainX509.Build(derivedCert);
                // Because the authority flag relaxes Build, the result also requires exactly two
                // elements, the device certificate and then the supplied root, with the root
                // matched by thumbprint.
                var isTrusted = isValid && chainX509.ChainElements.Count == 2; // 2 refers to root cert and device cert
                return isTrusted && chainX509.ChainElements[1].Certificate.Thumbprint == publicRootCert.Thumbprint;
            }
        }

        private bool VerifyWithBouncyCastle(X509Certificate2 derivedCert)
        {
            var publicRootCert = CertHelper.GetPublicRootForLicense();
            if (publicRootCert == null)
            {
                logger.Error("Cannot check the device models license without this certificate.");
                return false;
            }
            // Converts both certificates to BouncyCastle form; Verify throws when the device
            // certificate's signature does not check against the root's public key, and that
            // exception becomes false.
            var first = DotNetUtilities.FromX509Certificate(publicRootCert);
            var second = DotNetUtilities.FromX509Certificate(derivedCert);
            try
            {
                second.Verify(first.GetPublicKey());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Device Cert

    }
}
