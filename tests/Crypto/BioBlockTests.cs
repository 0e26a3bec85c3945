using System.Security.Cryptography;
using Sig.Crypto.BioBlocks;
using Xunit;

namespace Sig.Tests.Crypto
{
    public class BioBlockTests
    {
        [Fact]
        public void Encrypted_blocks_decrypt_with_the_key_recovered_through_the_preliminary_hash()
        {
            var blocks = new Queue<BioBlock>(Enumerable.Range(0, 5).Select(i => new BioBlock(i, 100 + i, 200 + i, 300 + i, i, 400 + i, 500 + i, 600 + i)));
            var preliminaryHash = TestPki.Sha256(new byte[] { 1, 2, 3 });
            var encryptor = new BioBlockEncryptor();

            var encrypted = BioBlockHelper.TransformBioBlocks(new Queue<BioBlock>(blocks), encryptor);
            var encryptedKey = encryptor.GetPreHashEncryptedRandomNumber(preliminaryHash);
            using var aes = AesMode.Create();
            aes.Key = preliminaryHash;
            var key = aes.CreateDecryptor().TransformFinalBlock(encryptedKey, 0, encryptedKey.Length);

            Assert.NotEqual(blocks, encrypted);
            Assert.Equal(blocks, BioBlockHelper.TransformBioBlocks(encrypted, new BioBlockDecryptor(key)));
        }
    }
}
