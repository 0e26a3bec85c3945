using System.Text;
using System.Security.Cryptography.X509Certificates;
using Sig.Crypto;
using Xunit;

namespace Sig.Tests.Crypto
{
    public class CmsTests
    {
        private static readonly byte[] content = Encoding.UTF8.GetBytes("document to sign");

        [Fact]
        public void Detached_signature_verifies_and_fails_after_one_content_byte_changes()
        {
            var keys = TestPki.NewKeys();
            var signedCms = TestPki.Sign(content, TestPki.NewCertificate("CN=Signer", keys.Public, null, keys.Private), keys.Private);
            var changed = (byte[])content.Clone();
            changed[0] ^= 1;

            Assert.True(Signature.Of(signedCms, TestPki.Sha256(content)).IsValid);
            Assert.False(Signature.Of(signedCms, TestPki.Sha256(changed)).IsValid);
        }

        [Fact]
        public void Signer_is_trusted_only_while_its_root_is_a_trusted_root()
        {
            var rootKeys = TestPki.NewKeys();
            var signerKeys = TestPki.NewKeys();
            var root = TestPki.NewCertificate("CN=Test root", rootKeys.Public, null, rootKeys.Private);
            var signer = TestPki.NewCertificate("CN=Signer under test root", signerKeys.Public, root, rootKeys.Private);
            var signature = Signature.Of(TestPki.Sign(content, signer, signerKeys.Private), TestPki.Sha256(content));
            var rootCertificate = new X509Certificate2(root.GetEncoded());
            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);

            Assert.False(signature.IsTrusted);
            store.Add(rootCertificate);
            try
            {
                Assert.True(signature.IsTrusted);
            }
            finally
            {
                store.Remove(rootCertificate);
                store.Close();
            }
        }
    }
}
