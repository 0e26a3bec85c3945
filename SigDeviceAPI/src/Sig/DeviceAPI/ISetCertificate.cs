/*
 * Installs the signing certificate from one of four sources: RSA parameters, a PKCS#12 file with
 * password, the certificate store by common name, or a PEM file. Reset clears it, and every call
 * returns an Error code.
 */
using System.Security.Cryptography;

namespace Sig.DeviceAPI
{
    public interface ISetCertificate
    {
        Error FromRSAParameters(RSAParameters rsaParameters);

        Error FromPKCS12File(string path, string password);

        Error FromCertStore(string commonName);

        Error FromRSAPrivatePem(string path);

        Error Reset();
    }
}
