/*
 * Decodes a Base64 product license, matches its text against a fixed field pattern, verifies an
 * MD5 checksum over the fields and reports whether it is a demo and whether it grants a primary or
 * tablet product code. The static CheckBase64License first checks that the input is well-formed
 * Base64; the instance path built by FromBase64License skips that check and maps the outcome to an
 * Error. A null result means the license could not be decoded or matched, while an all-false
 * result means the checksum did not match.
 */
using LanguageExt;
using NLog;
using Sig.DeviceAPI;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Sig.Driver.License
{
    internal class ProductLicense
    {
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        private string base64License;

        private ProductLicense() { }

        internal static ProductLicense FromBase64License(string base64License)
        {
            return new ProductLicense { base64License = base64License };
        }

        internal Error Check(bool isTablet)
        {
            var productLicense = CheckBase64License();

            // Null is treated as running without a license; IsDemo is not consulted on this path,
            // only the product code results.
            if (!productLicense.HasValue) return Error.ContinueWithoutLicense; // demo

            // A tablet holding a tablet code succeeds even when no primary code is licensed;
            // otherwise a primary code is required.
            if (isTablet && productLicense.Value.IsValidTabletPC)
            {
                return Error.SUCCESS;
            }

            if (!productLicense.Value.IsValid)
            {
                return Error.ContinueWithoutLicense;
            }

            return Error.SUCCESS;
        }

        internal static ProductLicenseCheckResult? CheckBase64License(string base64License)
        {
            if (!IsBase64(base64License))
            {
                logger.Error("Invalid Base64 string.");
                return null;
            }

            return CheckLicense(GetLicense(base64License));
        }

        private ProductLicenseCheckResult? CheckBase64License()
        {
            return CheckLicense(GetLicense());
        }

        private static ProductLicenseCheckResult? CheckLicense(string license)
        {
            if (license == null)
            {
                logger.Error("Failed to decode a license.");
                return null;
            }

            var matchResult = ProductLicenseMatcher.Match(license);
            if (matchResult == null)
            {
                logger.Error("Failed to decode a license.");
                return null;
            }

            if (!CheckCheckSum(matchResult))
            {
                logger.Error("Invalid product license.");
                return ProductLicenseCheckResult.GetInvalid();
            }

            // bool.TryParse ignores case, so "True" and "false" both parse; anything else leaves
            // isDemo false after the warning.
            var parseResult = bool.TryParse(matchResult.DemoChoice, out var isDemo);
            if (!parseResult)
            {
                logger.Warn("Could not parse demo choice.");
            }
            return new ProductLicenseCheckResult
            {
                IsDemo = isDemo,
                IsValid = IsValid(matchResult),
                IsValidTabletPC = IsValidTabletPC(matchResult),
            };
        }

        private static bool IsValidTabletPC(ProductLicenseMatchResult matchResult)
        {
            return IsValidProductCode(GetLicensedProductCodes(matchResult), ValidTabletPCProductCodes());
        }

        private static IEnumerable<string> ValidTabletPCProductCodes()
        {
            return new List<string>() { "004", "005" };
        }

        private static bool IsValid(ProductLicenseMatchResult matchResult)
        {
            return IsValidProductCode(GetLicensedProductCodes(matchResult), ValidPrimaryProductCodes());
        }

        private static IEnumerable<string> ValidPrimaryProductCodes()
        {
            return new List<string>() { "006", "007", "015", "018", "019", "020", "012", "002", "008", "016" };
        }

        private static string[] GetLicensedProductCodes(ProductLicenseMatchResult matchResult)
        {
            var licensed = matchResult.PrimaryProductCode;
            var other = matchResult.OtherProductCodes;
            // Primary and other codes are joined and cut into three-character codes; e.g. "006"
            // and "004005" give 006, 004 and 005.
            return SplitBySize(licensed + other, 3);
        }

        private static bool IsValidProductCode(string[] licensedProductCodes, IEnumerable<string> validProductCodes)
        {
            // Seeds with false and ORs in whether each code is listed, so the result is true when
            // any licensed code is in the list and false for an empty array; the final selector
            // returns the value unchanged.
            return licensedProductCodes.Aggregate(false, (valid, nextProductCode) => valid || validProductCodes.Contains(nextProductCode), Identity());
        }

        private static Func<bool, bool> Identity()
        {
            return (x) => x;
        }

        private static bool CheckCheckSum(ProductLicenseMatchResult matchResult)
        {
            // The computed text is uppercase hexadecimal and the comparison is case-sensitive, so
            // only an uppercase checksum in the license can match.
            return matchResult.CheckSum == EncodeSecondCheckSum(matchResult);
        }

        private static string EncodeSecondCheckSum(ProductLicenseMatchResult matchResult)
        {
            return EncodeSecondCheckSum(GetSecondLicense(matchResult));
        }

        private static string GetSecondLicense(ProductLicenseMatchResult matchResult)
        {
            // Concatenates the fields in this order and appends a fixed suffix; changing the order
            // or the suffix changes every expected checksum.
            return matchResult.Validity + matchResult.PrimaryProductCode
                + matchResult.OtherProductCodes + matchResult.DemoChoice
                + "21HdoA5x?%";
        }

        private string GetLicense()
        {
            return ProductLicense.GetLicense(base64License);
        }
        private static string GetLicense(string base64License)
        {
            try
            {
                return TryGetLicense(base64License);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        private static string TryGetLicense(string base64License)
        {
            // Decoded bytes are read as UTF-8; malformed Base64 throws here and GetLicense turns
            // that into null.
            if (base64License != null) return Encoding.UTF8.GetString(Convert.FromBase64String(base64License));
            return null;
        }

        internal static string[] SplitBySize(string text, int size)
        {
            // Integer division drops a trailing partial chunk, e.g. "00600" with size 3 yields
            // only "006".
            var count = text.Length / size;
            var array = new string[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = text.Substring(i * size, size);
            }
            return array;
        }

        internal static string EncodeSecondCheckSum(string input)
        {
            var result = CalculateMD5OfASCII(input);
            // Null here means hashing threw; CheckCheckSum then compares a non-empty matched
            // checksum against null, which fails.
            if (result == null) return null;

            return WideHex(result);
        }

        private static string WideHex(byte[] octets)
        {
            StringBuilder s = new StringBuilder();
            for (var i = 0; i < octets.Length; i++)
            {
                s.Append(WideHex(octets[i]));
            }
            return s.ToString();
        }

        private static string WideHex(byte octet)
        {
            // the format string X indicates that hexadecimal representation is desired, 
            // while the precision specifier 2 indicates that the resulting string should 
            // consist of a minimum of 2 characters. If fewer than 2 characters result, 
            // the string will be padded with leading 0 characters. The single digit one 
            // byte number 2 is thus narrowed up to "02".
            return octet.ToString("X2");
        }

        private static byte[] CalculateMD5OfASCII(string text)
        {
            try
            {
                return TryCalculateMD5OfASCII(text);
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }

        private static byte[] TryCalculateMD5OfASCII(string text)
        {
            using (var md5Hash = MD5.Create())
            {
                // Convert the input string to a byte array and compute the hash.
                var ascii = Encoding.ASCII.GetBytes(text);
                // Encoding.ASCII turns characters outside ASCII into '?', so texts differing only
                // in such characters hash alike.
                return md5Hash.ComputeHash(ascii);
            }
        }

        /// <summary>
        /// str.Length is read outside the try, so a null argument throws NullReferenceException
        /// instead of returning false.
        /// </summary>
        static bool IsBase64(string str)
        {
            // Crude length check

            if ((str.Length % 4) != 0)
            {
                return false;
            }

            // Convert

            try
            {
                // Round-trips through a UTF-8 string, so valid Base64 whose bytes are not valid
                // UTF-8 re-encodes differently and is rejected; the final comparison ignores case.
                var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(str));
                var reEncoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(decoded));
                if (str.Equals(reEncoded, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }

            }
            catch
            {
            }

            return false;
        }

    }

    internal struct ProductLicenseCheckResult
    {
        internal bool IsDemo;
        internal bool IsValid;
        internal bool IsValidTabletPC;

        /// <summary>
        /// default leaves all three flags false, which callers read as neither demo nor licensed.
        /// </summary>
        internal static ProductLicenseCheckResult GetInvalid()
        {
            return default(ProductLicenseCheckResult);
        }
    }

    internal class ProductLicenseMatcher
    {
        const int expectedNumberOfGroups = 6;
        private const string bar = "[|]";
        /// <summary>
        /// Five groups capture the Validity letters, the primary and other codes, the demo choice
        /// and the hexadecimal checksum, with literal pipes between fields; the code classes admit
        /// digits and the letters n, u and l, so a literal null passes the pattern.
        /// </summary>
        private const string licensePattern = "Validity=([a-zA-Z]+)"+bar+"PrimaryProductCode=([0-9null]+)"+bar+"OtherProductCodes=([0-9null]*)"+bar+"DemoChoice=([a-zA-Z]+)"+bar+"#start([0-9A-Fa-f]+)#end";
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();
        private static Regex regex = new Regex(licensePattern);

        internal static ProductLicenseMatchResult Match(string productLicense)
        {
            try
            {
                var match = regex.Match(productLicense);
                // A successful match always has six groups, the whole match plus five captures;
                // the pattern is not anchored, so it can match inside longer text.
                if (match.Success && expectedNumberOfGroups == match.Groups.Count)
                {
                    return new ProductLicenseMatchResult
                    {
                        Validity = match.Groups[1].Value,
                        PrimaryProductCode = match.Groups[2].Value,
                        OtherProductCodes = match.Groups[3].Value,
                        DemoChoice = match.Groups[4].Value,
                        CheckSum = match.Groups[5].Value
                    };

                }
                return null;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return null;
            }
        }
    }

    internal class ProductLicenseMatchResult
    {
        internal string Validity = string.Empty;
        internal string DemoChoice = string.Empty;
        internal string PrimaryProductCode = string.Empty;
        internal string OtherProductCodes = string.Empty;
        internal string CheckSum = string.Empty;
    }
}
