using System.Text;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Sig.Crypto;
using Xunit;

namespace Sig.Tests.Crypto
{
    public class PemTests
    {
        [Fact]
        public void Keys_and_certificate_are_read_back_and_a_malformed_file_gives_null()
        {
            var keys = TestPki.NewKeys();
            var privateKey = (RsaPrivateCrtKeyParameters)keys.Private;
            var certificate = TestPki.NewCertificate("CN=PEM test", keys.Public, null, keys.Private);
            var certificatePath = Path.GetTempFileName();
            File.WriteAllText(certificatePath, Pem(certificate));

            foreach (var pem in new[] { Pem(privateKey), Pem(new Pkcs8Generator(privateKey).Generate()) })
            {
                var read = PemHelper.GetRSAPrivateKey(Encoding.ASCII.GetBytes(pem));
                Assert.Equal(privateKey.Modulus, new BigInteger(1, read?.Modulus));
                Assert.Equal(privateKey.Exponent, new BigInteger(1, read?.D));
            }
            Assert.Equal(certificate.GetEncoded(), PemHelper.GetCertificate(certificatePath)?.RawData);

            Assert.Null(PemHelper.GetRSAPrivateKey(Encoding.ASCII.GetBytes("-----BEGIN RSA PRIVATE KEY-----\nAAAA\n-----END RSA PRIVATE KEY-----\n")));
            Assert.Null(PemHelper.GetCertificate(Encoding.ASCII.GetBytes("-----BEGIN CERTIFICATE-----\n#not base64#\n-----END CERTIFICATE-----\n")));
            Assert.Null(PemHelper.GetCertificate(Encoding.ASCII.GetBytes(Pem(privateKey))));
            File.Delete(certificatePath);
        }

        private static string Pem(object value)
        {
            var text = new StringWriter();
            new PemWriter(text).WriteObject(value);
            return text.ToString();
        }
    }
}
