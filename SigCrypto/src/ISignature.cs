using System.Security.Cryptography.Pkcs;

namespace Sig.Crypto
{
    public interface ISignature
    {
        byte[] MessageDigest { get; }

        SignedCms SignedCms { get; }

        /// <summary>
        /// Indicates if the signature is valid.
        /// </summary>
        bool IsValid { get; }

        bool IsTrusted { get; }
    }
}
