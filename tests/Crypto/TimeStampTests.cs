using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Sig.Crypto;
using Sig.Stubs;
using Xunit;

namespace Sig.Tests.Crypto
{
    public class TimeStampTests
    {
        [Fact]
        public async Task Stamp_adds_the_token_of_the_tsa_and_an_unreachable_tsa_gives_null()
        {
            var keys = TestPki.NewKeys();
            var signedCms = TestPki.Sign(new byte[] { 1, 2, 3 }, TestPki.NewCertificate("CN=Signer", keys.Public, null, keys.Private), keys.Private);
            var port = Sig.Tests.Driver.PadHostFixture.FreePort();
            SignedCms? stamped;
            using (TsaServer.Start(port))
            {
                stamped = await TimeStamper.StampFirstSignerInfoAsync(signedCms, HashAlgorithmName.SHA256, $"http://127.0.0.1:{port}/tsa/");
            }

            var attribute = Assert.Single(stamped!.SignerInfos[0].UnsignedAttributes.Cast<CryptographicAttributeObject>());
            Assert.Equal("1.2.840.113549.1.9.16.2.14", attribute.Oid.Value);
            var token = new TimeStampToken(new CmsSignedData(attribute.Values[0].RawData));
            Assert.Equal(TestPki.Sha256(signedCms.SignerInfos[0].GetSignature()), token.TimeStampInfo.GetMessageImprintDigest());
            Assert.Null(await TimeStamper.StampFirstSignerInfoAsync(signedCms, HashAlgorithmName.SHA256, $"http://127.0.0.1:{Sig.Tests.Driver.PadHostFixture.FreePort()}/tsa/"));
        }

    }
}
