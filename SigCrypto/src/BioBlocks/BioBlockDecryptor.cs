/*
 * Decrypts BioBlocks one at a time: each struct is marshalled to 16 bytes, run through a
 * single-block AES decrypt with the AesMode settings and the given key, then marshalled back.
 */
using System;
using System.Security.Cryptography;
using Sig.Crypto.Extensions;

namespace Sig.Crypto.BioBlocks
{
    [CLSCompliant(false)]
    public class BioBlockDecryptor : IBioBlockTransform
    {
        private readonly Aes aes;

        private readonly ICryptoTransform decryptor;

        public BioBlockDecryptor(byte[] key)
        {
            aes = AesMode.Create();
            // The key must be 16, 24 or 32 bytes, and the decryptor created next captures it.
            aes.Key = key;
            decryptor = aes.CreateDecryptor();
        }

        public BioBlock Transform(BioBlock bioBlock)
        {
            var byteArrayIn = bioBlock.ToByteArray();
            var byteArrayOut = new byte[16];
            decryptor.TransformBlock(byteArrayIn, 0, 16, byteArrayOut, 0);
            return byteArrayOut.ToStructure<BioBlock>();
        }
    }
}
