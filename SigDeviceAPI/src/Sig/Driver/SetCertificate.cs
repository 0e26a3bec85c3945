/*
 * Chooses the custom RSA key, and optionally its certificate, kept in the shared static fields
 * State.customRSA and State.customCertificate. Every setter updates both fields together: a
 * key-only source clears the certificate, a certificate source takes its key from that
 * certificate, and Reset clears both. Failures come back as Error codes instead of exceptions. A
 * certificate that cannot be found gives CertificateNotFound, and any other failure gives
 * ExceptionCaught. FromRSAPrivatePem parses a PEM file and then hands the result to
 * FromRSAParameters.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Sig.CryptoLibrary;
using Sig.DeviceAPI;
using NLog;

namespace Sig.Driver
{
    internal class SetCertificate : ISetCertificate
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        internal SetCertificate()
        {

        }

        /// <summary>
        /// Clears the key and the certificate together and always returns SUCCESS.
        /// </summary>
        public Error Reset()
        {
            State.customRSA = null;
            State.customCertificate = null;
            return Error.SUCCESS;
        }

        public Error FromRSAParameters(RSAParameters rsaParameters)
        {
            logger.Debug("Input = sensitive information.");
            try
            {
                // RSA.Create runs before either field changes. If it throws on inconsistent
                // parameters, both fields keep their earlier values.
                State.customRSA = RSA.Create(rsaParameters);
                // A raw key comes without a certificate, so a certificate left from an earlier
                // setter is dropped to keep the pair consistent.
                State.customCertificate = null;
                var ret = Error.SUCCESS;
                logger.Debug("Returns {return}({asInt})", ret, (int)ret);
                return ret;
            }
            catch (Exception e)
            {
                logger.Error(e, "Caught exception.");
                return Error.ExceptionCaught;
            }
        }

        public Error FromPKCS12File(string path, string password)
        {
            logger.Debug("Input = {inputs} and sensitive information.", new { path });
            try
            {
                // A wrong password or an unreadable file throws here, before either field is
                // assigned.
                State.customCertificate = new X509Certificate2(path, password);
                // GetRSAPrivateKey returns null when the certificate has no RSA private key. In
                // that case customRSA ends up null while the certificate is set.
                State.customRSA = State.customCertificate.GetRSAPrivateKey();
                var ret = Error.SUCCESS;
                logger.Debug("Returns {return}({asInt})", ret, (int)ret);
                return ret;
            }
            catch (Exception e)
            {
                logger.Error(e, "Caught exception.");
                return Error.ExceptionCaught;
            }
        }

        public Error FromCertStore(string commonName)
        {
            logger.Debug("Input = {inputs}", new { commonName });
            try
            {
                // A null result means no match. It is handled before State is touched, so the
                // earlier selection stays.
                X509Certificate2 cert = CertHelper.RetrieveCertFromStore(commonName);
                if (null == cert)
                {
                    logger.Error("Could not find the certificate with common name: {commonName}", commonName);
                    return Error.CertificateNotFound;
                }
                State.customCertificate = cert;
                State.customRSA = cert.GetRSAPrivateKey();
                var ret = Error.SUCCESS;
                logger.Debug("Returns {return}({asInt})", ret, (int)ret);
                return ret;
            }
            catch (ArgumentNullException anException)
            {
                // An ArgumentNullException from the lookup is reported as CertificateNotFound, the
                // same as a null result, and the exception is logged as well.
                var ret = Error.CertificateNotFound;
                logger.Error("Returns {return}({asInt})", ret, (int)ret);
                logger.Error(anException, "Caught exception.");
                return ret;
            }
            catch (Exception e)
            {
                logger.Error(e, "Caught exception.");
                return Error.ExceptionCaught;
            }
        }

        /// <summary>
        /// Read a .pem file to get the RSAParameters used to instanciate an RSA algorithm.
        /// </summary>
        /// <param name="path">Accessible path to the .pem file</param>
        /// <returns>Error code</returns>
        public Error FromRSAPrivatePem(string path)
        {
            logger.Debug("Input = {inputs}", new { path });
            try
            {
                // If parsing throws, FromRSAParameters is never called and State is unchanged. The
                // catch below turns the failure into ExceptionCaught.
                RSAParameters parameters = PemHelper.ParseRSAPrivateKey(path);
                // The error code from FromRSAParameters is passed back to the caller.
                var ret = this.FromRSAParameters(parameters);
                logger.Debug("Returns {return}({asInt})", ret, (int)ret);
                return ret;
            }
            catch (Exception e)
            {
                logger.Error(e, "Caught exception.");
                return Error.ExceptionCaught;
            }
        }
    }
}
