/*
 * Reads the pad's public key as raw bytes under the shared lock. The binary reader is built from
 * the device handle, its TRAM addressing flag and the crypto ID from CryptoID.CryptoIdChoice.
 */
using NLog;

using Sig.DeviceCom;

namespace Sig.Driver.Pad
{
    static class PadPublicKey
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        public static byte[]? Get()
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return null;
                }

                var cryptoId = CryptoID.CryptoIdChoice();
                if (!cryptoId.HasValue)
                {
                    logger.Error("Unknown crypto ID.");
                    return null;
                }

                var reader = new WelrarenComBinaryReader(DevInfo.DeviceHandle, DevInfo.IsTRAMAddressingSupported,
                    cryptoId.Value);
                var result = reader.ReadData((int) DataRequestType.PublicKey);
                // Only a positive read result returns the bytes; no device, no crypto ID or a
                // result of zero or less gives null.
                if (0 < result)
                    return reader.ToArray();
                logger.Error("Failed to query the notary key.");
                return null;
            }
        }
    }
}
