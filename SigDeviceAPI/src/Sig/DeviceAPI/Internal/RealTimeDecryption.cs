/*
 * Holds an optional RSA private key for real-time decryption. The key is set directly from RSA
 * parameters, or from a PEM file that is parsed and then passed to the same setter. Failures come
 * back as Error codes instead of exceptions.
 */
using LanguageExt;
using LanguageExt.Common;
using NLog;
using Sig.Crypto;
using Sig.CryptoLibrary;
using Sig.DeviceCom;
using static LanguageExt.Prelude;
using static LanguageExt.Seq;
using static LanguageExt.HashMap;
using Sig.DeviceAPI.Internal;
using System;
using SkiaSharp;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;


namespace Sig.DeviceAPI.Internal;
using IReadSigTagOptions = IReadSignatureImageOptions;


class RealTimeDecryption : IRealTimeDecryption
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// See comments of ISetCertificate.FromRSAPrivatePem
    public Error SetKeyFromRSAPrivatePem(string path)
    {
        logger.Debug("Input = {inputs}", new PathArg<string>(path));

        try
        {
            var privateKeyOpt = PemHelper.GetRSAPrivateKey(path);
            // The pattern matches only when a key was actually parsed. A null result takes the
            // GENERAL_FAILURE branch.
            if (privateKeyOpt is RSAParameters privateKey)
            {
                var e = SetKeyFromRSAParameters(privateKey);
                logger.Debug("Returns {return}({asInt})", e, (int)e);
                return e;
            }
            else
            {
                logger.Error("Failed to read the key from " + path + ".");
                // The stored key is left unchanged on this path.
                return Error.GENERAL_FAILURE;
            }
        }
        catch (Exception e)
        {
            logger.Error(e, "Caught exception.");
            // Any exception from reading or parsing the file maps to ExceptionCaught, and the
            // earlier key is kept.
            return Error.ExceptionCaught;
        }

    }

    public Error SetKeyFromRSAParameters(RSAParameters rsaParameters)
    {
        logger.Debug("Input = {inputs}", new SecretArg<RSAParameters>(rsaParameters));

        // This overwrites any earlier key without validating it, so the method always returns
        // SUCCESS.
        privateNotaryKey = Optional(rsaParameters);
        return Error.SUCCESS;
    }

    /// Custom notary certificate to support decryption even if there is no notary certificate in the device.
    internal Option<RSAParameters> privateNotaryKey = None;
}
