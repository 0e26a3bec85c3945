/*
 * Reads the pad certificate from the selected device as raw bytes. GetBinaryReader builds a binary
 * reader from the device handle, its TRAM addressing flag and the crypto ID chosen by
 * CryptoID.CryptoIdChoice. Get uses that reader to request the PadCert data block under the shared
 * lock.
 */
using NLog;

using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;

namespace Sig.Driver.Pad
{
    class PadCertificate
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        internal static byte[]? Get()
        {
            lock (ComLock)
            {
                var reader = GetBinaryReader();
                if (reader == null)
                {
                    logger.Error("Could not start reading.");
                    return null;
                }

                // A read result of zero or less counts as failure and yields null rather than an
                // empty array.
                if (reader.ReadData((int) DataRequestType.PadCert) <= 0)
                    return null;
                return reader.ToArray();
            }
        }

        internal static WelrarenComBinaryReader? GetBinaryReader()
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
                return reader;
            }
        }
    }
}
