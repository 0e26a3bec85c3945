/*
 * Reads a block of bytes from the pad once, at construction, through PadCertificate's binary
 * reader and keeps them as BioKey. BioKey is null when no reader is available or nothing was read.
 */
using System;
using System.Linq;
using Sig.DeviceCom;
using static Sig.Driver.Pad;
using LanguageExt;
using NLog;
namespace Sig.Driver
{
    internal class ReadRsaEncryptedAesKey
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private const byte zeroOctet = 0;
        internal byte[] BioKey { get; private set; }

        /// <summary>
        /// False when BioKey is null; true when every byte equals zero, which also holds for an
        /// empty array.
        /// </summary>
        internal bool IsZero => BioKey?.All(octet => octet.Equals(zeroOctet)) ?? false;

        internal ReadRsaEncryptedAesKey()
        {
            BioKey = Read();
        }

        internal byte[] Read()
        {
            lock (State.ComLock)
            {
                var binReader = PadCertificate.GetBinaryReader();
                if (binReader == null)
                {
                    logger.Error("Could not start a read sequence.");
                    return null;
                }
                int bytesCount = binReader.ReadData(0);
                if (0 < bytesCount)
                {
                    return binReader.ToArray();
                }
                logger.Error("Failed to read the encrypted AES key.");
                return null;
            }
        }
    }
}
