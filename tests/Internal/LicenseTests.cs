/*
 * Feeds ProductLicense.CheckBase64License a Base64 licence whose fields are followed by a checksum
 * between #start and #end. A licence that parses but fails its check gives a result with every
 * flag false. Text that cannot be parsed gives null.
 */
using System.Text;
using Sig.DeviceAPI.Internal.License;
using Xunit;

namespace Sig.Tests.Internal
{
    public class LicenseTests
    {
        private static string Base64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        [Fact]
        public void A_licence_that_fails_its_checksum_licenses_nothing()
        {
            // Values in the same order as the names below; the checksum is computed over these
            // values alone.
            var values = new[] { "unlimited", "006", "004017", "false", "false", "true", "false", "true", "false" };
            var names = new[] { "Validity", "PrimaryProductCode", "OtherProductCodes", "DemoChoice", "Evaluate", "TabletPC", "TabletPCWinTab", "TcpCytrix", "PDFPluginAsymetric" };
            // Pairs each name with its value as name=value|, so the text starts
            // Validity=unlimited|PrimaryProductCode=006|.
            var fields = string.Concat(names.Zip(values, (n, v) => n + "=" + v + "|"));
            // The checksum of the fields without the licence key.
            var checkSum = ProductLicense.EncodeSecondCheckSum(string.Concat(values));

            var result = ProductLicense.CheckBase64License(Base64(fields + "#start" + checkSum + "#end"));
            // The licence parses, so the result is not null even though nothing is licensed.
            Assert.NotNull(result);
            Assert.False(result.Value.IsValid || result.Value.IsValidTabletPC || result.Value.IsTCPCytrix || result.Value.IsDemo);

            // A licence with one field and a bare checksum, and text that is not Base64, both give
            // null.
            Assert.Null(ProductLicense.CheckBase64License(Base64("Validity=unlimited|#start00#end")));
            Assert.Null(ProductLicense.CheckBase64License("not base64!"));
        }
    }
}
