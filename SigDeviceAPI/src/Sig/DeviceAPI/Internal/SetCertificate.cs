/*
 * Holds a custom RSA key, and possibly its certificate, loaded from RSA parameters, a PKCS#12
 * file, the certificate store by common name, or a PEM file. Reset clears both. Each successful
 * loader replaces the stored state and reports SUCCESS only if a key ended up stored, otherwise
 * CertificateFilePrivateKeyMissing. Exceptions are logged and turned into error codes. The PEM
 * loader parses the file and then delegates to FromRSAParameters.
 */
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace Sig.DeviceAPI.Internal;

using System;
using NLog;
using LanguageExt;
using Sig.CryptoLibrary;
using Sig.Crypto;
using static LanguageExt.Prelude;

class SetCertificate : ISetCertificate
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    internal Option<RSA> customRsa = None;
    internal Option<X509Certificate2> customCertificate = None;

    internal SetCertificate() {}

    public Error Reset()
    {
        customRsa = None;
        customCertificate = None;
        return Error.SUCCESS;
    }

    public Error FromRSAParameters(RSAParameters rsaParameters)
    {
        logger.Debug("Input = {inputs}", new SecretArg<RSAParameters>(rsaParameters));

        // If RSA.Create throws on invalid parameters, the result is None instead of an exception,
        // so the earlier key is discarded and the call reports CertificateFilePrivateKeyMissing.
        customRsa = TryReadRsaParameters(rsaParameters).Match(
            v => Optional(v),
            e => None
            );
        // Bare parameters carry no certificate, so any earlier certificate is cleared to keep it
        // from pairing with the wrong key.
        customCertificate = None;
        return SuccessIfSomeKey();
    }

    private Error SuccessIfSomeKey()
    {
        var e = customRsa.IsSome ? Error.SUCCESS : Error.CertificateFilePrivateKeyMissing;
        logger.Debug("Returns {return}({asInt})", e, (int)e);
        return e;
    }

    static Try<RSA> TryReadRsaParameters(RSAParameters rsaParameters) =>
        new Try<RSA>(() => RSA.Create(rsaParameters));

    public Error FromPKCS12File(string path, string password)
    {
        logger.Debug("Input = {inputs} and sensitive information.", new PathArg<string>(path));
        try
        {
            // A bad file or wrong password throws here, before any field is assigned, so the
            // earlier state survives and the call returns ExceptionCaught.
            X509Certificate2 cert = new X509Certificate2(path, password);
            customCertificate = cert;
            // A certificate without an RSA private key gives None here. The certificate stays
            // stored, but the call reports CertificateFilePrivateKeyMissing.
            customRsa = Optional(cert.GetRSAPrivateKey());
            return SuccessIfSomeKey();
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Caught exception.");
            return Error.ExceptionCaught;
        }
    }

    /// Preferred method of retrieving a real-time decryption cert where it's already been stored in the cert store.
    /// Returns Error.CertificateNotFound if it can not be found.
    public Error FromCertStore(string commonName)
    {
        logger.Debug("Input = {inputs}", new NameArg<string>(commonName));
        try
        {
            X509Certificate2 cert = CertHelper.RetrieveCertFromStore(commonName);
            // When the lookup returns null, the call reports CertificateNotFound and leaves the
            // stored state untouched.
            if (null == cert)
            {
                logger.Error("Could not find the certificate with common name: {commonName}", commonName);
                return Error.CertificateNotFound;
            }

            customCertificate = cert;
            customRsa = Optional(cert.GetRSAPrivateKey());
            return SuccessIfSomeKey();
        }
        catch (System.ArgumentNullException e)
        {
            var r = Error.CertificateNotFound;
            logger.Error("Returns {return}({asInt})", r, (int)r);
            logger.Error(e, "Caught exception.");
            return r;
        }
        catch (Exception e)
        {
            logger.Error(e, "Caught exception.");
            return Error.ExceptionCaught;
        }

    }

    /// See comments of ISetRealTimeDecryptionKeyEx.RealTimeDecryptionKeyFromPemFile
    public Error FromRSAPrivatePem(string path)
    {
        logger.Debug("Input = {inputs}", new PathArg<string>(path));

        try
        {
            var privateKeyOpt = PemHelper.GetRSAPrivateKey(path);
            // Only a parsed key continues. A null result is reported as GENERAL_FAILURE.
            if (privateKeyOpt is RSAParameters privateKey)
            {
                // Delegating here means the PEM path also clears any stored certificate.
                var e = FromRSAParameters(privateKey);
                return e;
            }
            else
            {
                logger.Error("Failed to read the key from " + path + ".");
                return Error.GENERAL_FAILURE;
            }
        }
        catch (Exception e)
        {
            logger.Error(e, "Caught exception.");
            return Error.ExceptionCaught;
        }

    }
}
