/*
 * Central AES settings of ECB mode, no padding, 16-byte blocks and 32-byte keys; Create applies
 * them to each new Aes, so changing the public static mode fields alters every later instance.
 */
using System.Security.Cryptography;

namespace Sig.Crypto.BioBlocks
{
    public static class AesMode
    {
        public static CipherMode cipherMode = CipherMode.ECB;

        public static PaddingMode paddingMode = PaddingMode.None;

        public static byte[] IV => new byte[blockSize];

        public const int blockSize = 16;

        public const int keySize = 32;

        public static Aes Create()
        {
            var aes = Aes.Create();
            aes.IV = IV;
            aes.Mode = cipherMode;
            aes.Padding = paddingMode;
            return aes;
        }
    }
}
