/*
 * Returns one shared HashAlgorithm instance for SHA-256, SHA-384 or SHA-512, each created once
 * when the class is first used. Any other name yields null.
 */
namespace Sig.Crypto
{
    using System.Security.Cryptography;


    internal class Digester
    {
        private readonly static SHA256 SHA256 = SHA256.Create();
        private readonly static SHA384 SHA384 = SHA384.Create();
        private readonly static SHA512 SHA512 = SHA512.Create();

        internal static HashAlgorithm Get(HashAlgorithmName hashAlgorithmName)
        {
            if (hashAlgorithmName == HashAlgorithmName.SHA256) return SHA256;
            if (hashAlgorithmName == HashAlgorithmName.SHA384) return SHA384;
            if (hashAlgorithmName == HashAlgorithmName.SHA512) return SHA512;
            return null;
        }
    }
}
