/*
 * Sets the RSA private key used for real-time decryption and stores it in the shared static field
 * State.privateNotaryKey. Both methods return ExceptionCaught instead of throwing when an
 * exception occurs. They log the path or the result, but never the key material itself.
 */
using Sig.CryptoLibrary;
using NLog;
using System;
using System.Security.Cryptography;

namespace Sig.Driver
{
    internal class RealTimeDecryption : DeviceAPI.IRealTimeDecryption
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read a .pem file to get the RSAParameters used to instanciate an RSA algorithm.
        /// </summary>
        /// <param name="path">Accessible path to the .pem file</param>
        /// <returns>Error code</returns>
        public DeviceAPI.Error SetKeyFromRSAPrivatePem(string path)
        {
            // Parsing runs before the key is stored. A missing file or bad PEM is therefore caught
            // below, and it leaves the previous key in place.
            logger.Debug("Input = {inputs}", new { path });
            try
            {
                RSAParameters parameters = PemHelper.ParseRSAPrivateKey(path);
                this.SetKeyFromRSAParameters(parameters);
                var ret = DeviceAPI.Error.SUCCESS;
                logger.Debug("Returns {return}({asInt})", ret, (int)ret);
                return ret;
            }
            catch (Exception e)
            {
                logger.Error(e, "Caught exception.");
                return DeviceAPI.Error.ExceptionCaught;
            }
        }

        /// <summary>
        /// The parameters are stored as given; nothing here checks that they form a usable key.
        /// </summary>
        public DeviceAPI.Error SetKeyFromRSAParameters(RSAParameters rsaParameters)
        {
            logger.Debug("Input = sensitive information.");
            try
            {
                // Replaces any earlier key for every later reader of State.
                State.privateNotaryKey = rsaParameters;
                var ret = DeviceAPI.Error.SUCCESS;
                logger.Debug("Returns {return}({asInt})", ret, (int)ret);
                return ret;
            }
            catch (Exception e)
            {
                logger.Error(e, "Caught exception.");
                return DeviceAPI.Error.ExceptionCaught;
            }
        }
    }
}
