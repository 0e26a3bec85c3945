/*
 * Splits a decoded licence line into its fields with one regular expression and returns the raw
 * strings, one per capture group in pattern order. Nothing is validated or converted here; a
 * failed match or an exception is logged and gives null, so callers must check for null.
 */
using System;
using System.Text.RegularExpressions;
using NLog;

namespace Sig.DeviceAPI.Internal.License
{
    /// <summary>
    /// A decoded licence is one line of fields separated by '|', the checksum last:
    /// Validity=…|PrimaryProductCode=…|OtherProductCodes=…|DemoChoice=…|Evaluate=…|TabletPC=…|
    /// TabletPCWinTab=…|TcpCytrix=…|PDFPluginAsymetric=…|#start(hex)#end
    /// </summary>
    internal class ProductLicenseMatcher
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A character class, so the bar matches literally instead of acting as regex alternation.
        /// </summary>
        private const string bar = "[|]";
        /// <summary>
        /// The pattern is unanchored, so text before or after the licence is ignored, but the
        /// fields must come in this order. The class [0-9null] accepts digits and the letters n, u
        /// and l, so the word null passes; the starred groups may capture empty strings.
        /// </summary>
        private const string licensePattern = "Validity=([a-zA-Z]+)" + bar + "PrimaryProductCode=([0-9null]+)" + bar +
            "OtherProductCodes=([0-9null]*)" + bar + "DemoChoice=([a-zA-Z]+)" + bar + "Evaluate=([^|]*)" + bar +
            "TabletPC=([^|]*)" + bar + "TabletPCWinTab=([^|]*)" + bar + "TcpCytrix=([^|]*)" + bar +
            "PDFPluginAsymetric=([^|]*)" + bar + "#start([0-9A-Fa-f]+)#end";
        private static readonly Regex regex = new Regex(licensePattern);

        /// <returns>null when the text is not a licence</returns>
        internal static ProductLicenseMatchResult Match(string productLicense)
        {
            try
            {
                var match = regex.Match(productLicense);
                if (!match.Success)
                {
                    logger.Error("Not a product licence.");
                    return null;
                }
                // Group 0 is the whole match, so the fields start at 1; for example Group(10) is
                // the hex between #start and #end.
                string Group(int i) => match.Groups[i].Value;
                return new ProductLicenseMatchResult
                {
                    Validity = Group(1),
                    PrimaryProductCode = Group(2),
                    OtherProductCodes = Group(3),
                    DemoChoice = Group(4),
                    Evaluate = Group(5),
                    TabletPC = Group(6),
                    TabletPCWinTab = Group(7),
                    TcpCytrix = Group(8),
                    PDFPluginAsymetric = Group(9),
                    CheckSum = Group(10)
                };
            }
            catch (Exception e)
            {
                // Regex.Match throws ArgumentNullException for a null licence, which also ends
                // here as null.
                logger.Error(e);
                return null;
            }
        }
    }

    internal class ProductLicenseMatchResult
    {
        internal string Validity = string.Empty;
        internal string PrimaryProductCode = string.Empty;
        internal string OtherProductCodes = string.Empty;
        internal string DemoChoice = string.Empty;
        internal string Evaluate = string.Empty;
        internal string TabletPC = string.Empty;
        internal string TabletPCWinTab = string.Empty;
        internal string TcpCytrix = string.Empty;
        internal string PDFPluginAsymetric = string.Empty;
        internal string CheckSum = string.Empty;
    }
}
