/*
 * Sets the RSA private key for real-time decryption, either from parameters or from a PEM file
 * path.
 */
using System.Security.Cryptography;

namespace Sig.DeviceAPI
{
    public interface IRealTimeDecryption
        {
        Error SetKeyFromRSAParameters(RSAParameters rsaParameters);

        Error SetKeyFromRSAPrivatePem(string path);
    }
}
