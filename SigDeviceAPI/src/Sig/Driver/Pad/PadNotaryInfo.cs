/*
 * Reads the notary information block from the pad using the chosen crypto ID, and can return it as
 * text decoded as ISO-8859-1.
 */
using NLog;
using System.Text;

using Sig.DeviceCom;

namespace Sig.Driver.Pad
{
    static class PadNotaryInfo
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// Returns an empty array when the first device check, outside the lock, finds no device.
        /// It returns null when the check inside the lock fails, when no crypto ID is chosen, or
        /// when the read result is zero or less.
        /// </summary>
        internal static byte[]? Get()
        {
            if (DevInfo == null)
            {
                logger.Error("No device.");
                return new byte[] { };
            }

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

                if (reader.ReadData((int) DataRequestType.NotaryInfo) > 0)
                    return reader.ToArray();

                logger.Error("Failed to query the notary information.");
                return null;
            }
        }

        internal static string? GetAsISO88591EncodedText()
        {
            var notaryInfoResponse = Get();
            if (notaryInfoResponse == null)
                return null;

            var text = ToISO88591String(notaryInfoResponse);
            return text;
        }

        /// <summary>
        /// ISO-8859-1 maps each byte to the character with the same code, so every byte becomes
        /// exactly one character and no input fails to decode.
        /// </summary>
        static string ToISO88591String(byte[] array)
        {
            return Encoding.GetEncoding(/* ISO-8859-1 */ 28591).GetString(array);
        }
    }
}
