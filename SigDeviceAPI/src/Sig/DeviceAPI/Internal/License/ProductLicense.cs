using NLog;
using Sig.DeviceAPI.Internal.Crypto;
using Sig.DeviceCom;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Sig.DeviceAPI.Internal.License
{
    /// <summary>
    /// Holds an undecoded base64 license; nothing is decoded or checked until Check runs, so
    /// creating the object never fails.
    /// </summary>
    class ProductLicense
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private string base64License;

        private ProductLicense() { }

        /// <summary>
        ///    Building the product license object
        /// </summary>
        /// <param name="base64License"> Base64 encoded string</param>
        internal static ProductLicense FromBase64License(string base64License) =>
            new()
            {
                base64License = base64License
            };

        /// <summary>
        ///     Based on the input flag, check whether it's license valid does
        ///     1. return error when license is not valid
        ///     2. return success when license if valid (including tablet license if the flag demands it)
        /// </summary>
        /// <returns> Driver error code </returns>
        internal Error Check(bool isTablet)
        {
            var result = CheckBase64License();

            // Null means the license could not be decoded or matched, and it is handled the same
            // as an invalid license.
            if(!result.HasValue)
            {
                return Error.ContinueWithoutLicense;
            }

            // For tablets, a tablet product code alone is enough even with no valid primary code;
            // otherwise a primary code is required.
            if(isTablet && result.Value.IsValidTabletPC)
            {
                return Error.SUCCESS;
            }
            else if(!result.Value.IsValid)
            {
                return Error.ContinueWithoutLicense;
            }

            return Error.SUCCESS;
        }



        /// <summary>
        ///     Check the concrete base64 license
        /// </summary>
        /// <param name="base64License">base64 license string</param>
        /// <returns> return null if some issue with base64 encoded string and type of license</returns>
        internal static ProductLicenseCheckResult? CheckBase64License(string base64License)
        {
            // Malformed input is rejected here with one specific message, before any decoding is
            // tried.
            if(!IsBase64(base64License))
            {
                logger.Error("Invalid Base64 string.");
                return null;
            }

            return CheckLicense(GetLicense(base64License));
        }

        private ProductLicenseCheckResult? CheckBase64License() => CheckLicense(GetLicense());

        /// <returns>return null if some issue with license</returns>
        private static ProductLicenseCheckResult? CheckLicense(string license)
        {
            if(null == license)
            {
                // failure would have been logged before.
                logger.Error("Failed to decode a license.");
                return null;
            }

            ProductLicenseMatchResult matchResult = ProductLicenseMatcher.Match(license);
            if(null == matchResult)
            {
                // failure would have been logged before.
                logger.Error("Failed to decode a license.");
                return null;
            }

            // A checksum mismatch gives an all-false result rather than null, so callers can tell
            // a bad checksum from undecodable input.
            if(!CheckCheckSum(matchResult))
            {
                logger.Error("Invalid product license.");
                return ProductLicenseCheckResult.GetInvalid();
            }

            // On a parse failure isDemo keeps its default of false, so an unreadable demo flag
            // counts as non-demo.
            if(!bool.TryParse(matchResult.DemoChoice, out bool isDemo))
            {
                logger.Warn("Could not parse demo choice.");
            }

            return new ProductLicenseCheckResult()
            {
                IsDemo = isDemo,
                IsValid = IsValid(matchResult),
                IsValidTabletPC = IsValidTabletPC(matchResult),
                IsTCPCytrix = IsValidTcpCytrix(matchResult)
            };
        }

        private static bool IsValidTcpCytrix(ProductLicenseMatchResult matchResult) =>
            IsValidProductCode(GetLicensedProductCodes(matchResult), ValidTcpCytrixProductCodes());

        private static bool IsValidTabletPC(ProductLicenseMatchResult matchResult) =>
            IsValidProductCode(GetLicensedProductCodes(matchResult), ValidTabletPCProductCodes());

        private static IEnumerable<string> ValidTcpCytrixProductCodes() => new List<string> { "017" };

        private static IEnumerable<string> ValidTabletPCProductCodes() => new List<string> { "004", "005" };

        private static bool IsValid(ProductLicenseMatchResult matchResult) =>
            IsValidProductCode(GetLicensedProductCodes(matchResult), ValidPrimaryProductCodes());

        private static IEnumerable<string> ValidPrimaryProductCodes() =>
            new List<string> { "006", "007", "015", "018", "019", "020", "012", "002", "008" ,"016"};

        private static string[] GetLicensedProductCodes(ProductLicenseMatchResult matchResult)
        {
            string primary = matchResult.PrimaryProductCode;
            string other = matchResult.OtherProductCodes;

            // Codes are concatenated and cut into three-character codes, e.g. "006" + "004017"
            // gives "006", "004", "017"; a primary code that is not three characters long shifts
            // every later code.
            return SplitBySize(primary + other, 3);
        }

        /// <summary>
        /// Same result as Any: true once any licensed code is in the valid list; the Identity
        /// selector returns the folded value unchanged.
        /// </summary>
        private static bool IsValidProductCode(
            string[] licensedProductCodes,
            IEnumerable<string> validProductCodes)
        => licensedProductCodes.Aggregate(false,
                // note that false on purpose -- initial value
                // and by default (empty list, empty tree) the function yields false.
                (valid, nextProductCode) => valid || validProductCodes.Contains(nextProductCode),
                Identity()
            );

        private static Func<bool, bool> Identity()
        {
            return x => x;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison against uppercase hex, so a lowercase checksum never
        /// matches; a failed hash gives null, which only a null checksum equals.
        /// </summary>
        private static bool CheckCheckSum(ProductLicenseMatchResult matchResult) =>
            matchResult.CheckSum == EncodeSecondCheckSum(matchResult);

        private static string EncodeSecondCheckSum(ProductLicenseMatchResult matchResult) =>
            EncodeSecondCheckSum(GetSecondLicense(matchResult));

        /// <summary>
        /// Field order and the trailing key string are part of the hashed text; reordering or
        /// adding a field changes every checksum.
        /// </summary>
        private static string GetSecondLicense(ProductLicenseMatchResult matchResult) =>
            matchResult.Validity +
            matchResult.PrimaryProductCode +
            matchResult.OtherProductCodes +
            matchResult.DemoChoice +
            matchResult.Evaluate +
            matchResult.TabletPC +
            matchResult.TabletPCWinTab +
            matchResult.TcpCytrix +
            matchResult.PDFPluginAsymetric +   // to support PDF plugin dongleless feature 
            "CHECKSUM_KEYSTRING_PLACEHOLDER";           // CHECKSUM_KEYSTRING

        /// <returns>
        ///     return null when it's not base64 encoded string
        ///     else the decoded string
        /// </returns>
        private string GetLicense() => GetLicense(base64License);

        private static string GetLicense(string base64License)
        {
            try
            {
                return TryGetLicense(base64License);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// FromBase64String throws on malformed input; GetLicense catches it, logs it and returns
        /// null.
        /// </summary>
        private static string TryGetLicense(string base64License)
        {
            if(null == base64License)
            {
                // indicate fail -- note upstream explicitly checks for null in such cases.
                // complicates error handling in upstream if one were asked to throw an exception here.
                return null;
            }
            return Encoding.UTF8.GetString(System.Convert.FromBase64String(base64License));
        }

        /// <summary>
        ///     split a string into number of chunks based on their sizes
        /// </summary>
        /// <returns> new string array </returns>
        internal static string[] SplitBySize(string text, int size)
        {
            // Integer division drops a short tail, e.g. length 10 with size 3 gives three chunks;
            // empty text gives an empty array.
            int count = text.Length / size;
            var result = new string[count];

            for(int i = 0; i < count; ++i)
            {
                result[i] = text.Substring(i * size, size);
            }

            return result;
        }

        internal static string EncodeSecondCheckSum(string input)
        {
            byte[] md5BufferOut = CalculateMD5OfASCII(input);
            if (null == md5BufferOut)
            {
                // failure would have been logged before.
                return null;
            }
            // Two uppercase hex digits per byte, so the 16-byte MD5 becomes 32 characters.
            return WideHex(md5BufferOut);
        }

        private static string WideHex(byte[] octets){
            StringBuilder hex = new StringBuilder();
            for(int index=0; index<octets.Length; ++index){
                hex.Append(WideHex(octets[index]));
            }
            return hex.ToString();
        }
        private static string WideHex(byte octet) => octet.ToString("X2");

        private static byte[] CalculateMD5OfASCII(string text) {
            try
            {
                return TryCalculateMD5OfASCII(text);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }

        private static byte[] TryCalculateMD5OfASCII(string text) {
                using(MD5 md5 = MD5.Create())
                {
                    // In .NET Engine, the string should be US-ASCII Encoded string
                    byte[] input = Encoding.ASCII.GetBytes(text);
                    // Encoding.ASCII turns every non-ASCII character into '?', so texts that
                    // differ only there hash alike.
                    return md5.ComputeHash(input);
                }
        }

        private static bool IsBase64(string str)
        {
            // Padded base64 always has a length that is a multiple of 4, so other lengths fail
            // without decoding.
            if(0 != (str.Length % 4))
            {
                return false;
            }
            try
            {
                // Round trip through UTF-8: payloads that are not valid UTF-8, or that use
                // non-canonical encodings, come back different and are rejected.
                var utf8 = Encoding.UTF8.GetString(System.Convert.FromBase64String(str));
                var base64 = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(utf8));
                if(str.Equals(base64, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            catch
            {
                // ignored
            }
            return false;
        }
    }

    /// <summary>
    /// Every flag defaults to false, so default(ProductLicenseCheckResult) equals GetInvalid().
    /// </summary>
    internal struct ProductLicenseCheckResult
    {
        internal bool IsDemo;
        internal bool IsValid;
        internal bool IsValidTabletPC;
        internal bool IsTCPCytrix;

        internal static ProductLicenseCheckResult GetInvalid() => new()
        {
            IsDemo = false,
            IsValid = false,
            IsValidTabletPC = false,
            IsTCPCytrix = false
        };
    }
}
