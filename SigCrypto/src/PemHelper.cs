/*
 * Loads X.509 certificates and RSA private keys from PEM text given as a file path or as raw
 * bytes. Internal steps return LanguageExt Either values, with error text on the left, or Option
 * values. The public methods collapse these: on failure they log the error text through NLog and
 * return null. Certificates are decoded by hand from the BEGIN/END CERTIFICATE lines and base64.
 * Private keys go through BouncyCastle's PemReader and are converted to .NET RSAParameters.
 */
namespace Sig.Crypto
{

    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;

    using NLog;

    using LanguageExt;

    using Org.BouncyCastle.Crypto;
    using Org.BouncyCastle.Crypto.Parameters;
    using Org.BouncyCastle.Security;
    using Org.BouncyCastle.OpenSsl;

    using static LanguageExt.Prelude;


    public static class PemHelper
    {
        private static Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the X509Certificate2 certificate contained at the specified filesystem path.
        /// </summary>
        public static X509Certificate2 GetCertificate(string path)
        {
            // MatchUnsafe is used because the error branch returns null, which LanguageExt's Match
            // does not accept.
            return EitherGetCertificate(path).MatchUnsafe(identity, (error) => {
                logger.Error(error);
                return null;
            });
        }

        public static X509Certificate2 GetCertificate(byte[] pemFile)
        {
            return EitherGetCertificate(pemFile).MatchUnsafe(identity, (error) => {
                logger.Error(error);
                return null;
            });
        }

        /// <summary>
        /// Returns the RSA private key parameters read from the PEM file at the specified filesystem path.
        /// </summary>
        public static RSAParameters? GetRSAPrivateKey(string path)
        {
            // A file-read exception and a PEM parse failure both end as a logged string and a null
            // result, so callers cannot tell them apart.
            return ReadBytes(path)
                .Bind(EitParseRSAPrivateKeyWithBouncy)
                .MatchUnsafe(
                    x => new Nullable<RSAParameters>(x),
                    (string error) => {
                        logger.Error(error);
                        return null;
                    }
                );
        }

        public static RSAParameters? GetRSAPrivateKey(byte[] pemFile)
        {
            // Same path as the file overload without the read step. A parse failure logs only the
            // fixed message, not the underlying exception.
            return EitParseRSAPrivateKeyWithBouncy(pemFile)
                .MatchUnsafe(
                    x => new Nullable<RSAParameters>(x),
                    (string error) => {
                        logger.Error(error);
                        return null;
                    }
                );
        }

        private static Either<string, X509Certificate2> EitherGetCertificate(byte[] file)
        {
            // The bytes become lines first so they follow the same marker and base64 checks as
            // text read from a file.
            return GetCertificateFromLines(ReadLines(file).ToArray().ToArray());
        }

        private static IEnumerable<string> ReadLines(byte[] file)
        {
            var reader = new StreamReader(file.ToMemoryStream());
            var lines = new List<string>();

            // ReadLine drops both CRLF and LF endings, so either line style yields the same marker
            // lines.
            var line = reader.ReadLine();
            while (line != null)
            {
                lines.Add(line);
                line = reader.ReadLine();
            }

            return lines;
        }

        private static Either<string, X509Certificate2> EitherGetCertificate(string path)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception exception)
            {
                return exception.ToString();
            }

            return GetCertificateFromLines(lines);
        }

        private static Either<string, X509Certificate2> GetCertificateFromLines(string[] lines)
        {
            // Accepts exactly one certificate: the first line must be the BEGIN marker and the
            // last must be the END marker. Leading whitespace, a second certificate, or an extra
            // blank line at the end all fail. A single trailing newline does not, because it adds
            // no empty line.
            if (lines.Length == 0 || lines[0] != "-----BEGIN CERTIFICATE-----" || lines[lines.Length - 1] != "-----END CERTIFICATE-----")
            {
                return "Files seems to be invalid.";
            }

            var contents = new StringBuilder();
            // Inner lines are joined with no separator, so base64 wrapped across lines becomes one
            // string. For example, [BEGIN, "MIIB", "AA==", END] becomes "MIIBAA==".
            for (int i = 1; i < lines.Length - 1; ++i)
            {
                contents.Append(lines[i]);
            }

            try
            {
                // Invalid base64 or a DER payload that fails to parse is returned as the exception text.
                byte[] bytes = Convert.FromBase64String(contents.ToString());
                return new X509Certificate2(bytes);
            }
            catch (Exception exception)
            {
                return exception.ToString();
            }
        }

        /// <summary>
        /// Only RSA keys in CRT form are converted; any other private key type gives None.
        /// </summary>
        internal static Option<RSAParameters> FromKeyPair(AsymmetricCipherKeyPair x) => (x.Private as RsaPrivateCrtKeyParameters) != null
                ? Some(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)x.Private)) : None;

        /// <summary>
        /// PemReader may return either a bare RSA private key or a key pair, depending on the PEM
        /// block, and both forms are handled. Any other object gives None.
        /// </summary>
        internal static Option<RSAParameters> FromPemObject(object keyPair) => (keyPair as RsaPrivateCrtKeyParameters) != null
                ? Some(DotNetUtilities.ToRSAParameters((RsaPrivateCrtKeyParameters)keyPair))
                : (keyPair as AsymmetricCipherKeyPair) != null ? FromKeyPair((AsymmetricCipherKeyPair)keyPair) : None;

        private static Option<RSAParameters> ParseRSAPrivateKeyWithBouncy(byte[] pemOctets) => ReadPemObject(pemOctets).Bind(FromPemObject);

        private static Either<string, RSAParameters> EitParseRSAPrivateKeyWithBouncy(byte[] pemOctets)
            => ParseRSAPrivateKeyWithBouncy(pemOctets).ToEither("Failed to parse this PEM file.");

        /// <summary>
        /// Any exception thrown while reading becomes None, so its detail is lost and callers see
        /// only the generic parse message.
        /// </summary>
        internal static Option<object> ReadPemObject(byte[] pemOctets) => Try(() => {
            using (var reader = new StreamReader(pemOctets.ToMemoryStream()))
            {
                return (object)new PemReader(reader).ReadObject();
            }
        }).Match(Some, _ => None);

        /// <summary>
        /// A read failure is returned as the full exception text, which GetRSAPrivateKey then logs.
        /// </summary>
        private static Either<string, byte[]> ReadBytes(string path)
        {
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (Exception exception)
            {
                return exception.ToString();
            }
        }

        private static MemoryStream ToMemoryStream(this byte[] buffer)
        {
            var result = new MemoryStream(buffer);
            result.Seek(0, SeekOrigin.Begin);
            return result;
        }

    }
}
