/*
 * Encrypts BioBlocks one block at a time with the AesMode settings, and can also encrypt its own
 * AES key under a document hash so the key can be passed on in encrypted form.
 */
using System.Security.Cryptography;
using Sig.Crypto.Extensions;

namespace Sig.Crypto.BioBlocks
{
    public class BioBlockEncryptor : IBioBlockTransform
    {
        private readonly Aes aes;

        private readonly ICryptoTransform encryptor;

        /// <summary>
        /// Without a key argument, Aes.Create supplies a random key, which this encryptor captures.
        /// </summary>
        public BioBlockEncryptor()
        {
            aes = AesMode.Create();
            encryptor = aes.CreateEncryptor();
        }

        /// <summary>
        /// The base constructor already built an encryptor for the random key, so it is rebuilt
        /// here after the key is replaced.
        /// </summary>
        public BioBlockEncryptor(byte[] key) : this()
        {
            aes.Key = key;
            encryptor = aes.CreateEncryptor();
        }

        public BioBlock Transform(BioBlock bioBlock)
        {
            var byteArrayIn = bioBlock.ToByteArray();
            var byteArrayOut = new byte[16];
            encryptor.TransformBlock(byteArrayIn, 0, 16, byteArrayOut, 0);
            return byteArrayOut.ToStructure<BioBlock>();
        }

        public byte[] GetPreHashEncryptedRandomNumber(byte[] preliminaryDocumentHash)
        {
            using var preHashAes = AesMode.Create();
            preHashAes.Key = preliminaryDocumentHash;
            // The document hash serves as the AES key and must be a valid key length; exactly 32
            // bytes of the current key are read, two blocks as unpadded ECB requires, so a shorter
            // key makes this throw.
            return preHashAes.CreateEncryptor().TransformFinalBlock(aes.Key, 0, 32);
        }
    }
}
