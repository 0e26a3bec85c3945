/*
 * Builds the HID report handler for pads that send encrypted bio blocks. It loads the device's V1
 * AES key and wraps it in a BioBlockDecryptor. The handler passes each report to the processor
 * together with that decryptor and a pressure-based validity test.
 */
using System;
using Sig.Crypto.BioBlocks;
using Sig.DeviceCom;
using NLog;
using Sig.CustomExtensions;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class Report2Receiver
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static DataReceived GetHandler(Device device, PadReportProcessor reportProcessor)
        {
            Predicate<BioBlock> isValid = (BioBlock decryptedblock) => IsValidFrame(decryptedblock);
            string key = device.GetNaturaSignPadV1AesKey();
            // Without a key no handler is built, and the exception reaches the caller of
            // GetHandler.
            if (key == null)
                throw new Exception("No standard V1.x Hid Aes key found in the file hidkeys.ini");
            logger.Trace("Report2Receiver.GetHandler: V1 HidEncryptedkey loaded.");
            BioBlockDecryptor decryptor = new BioBlockDecryptor(key.HexStringToByteArray());
            return (octets) => reportProcessor.ProcessReport(isValid, octets, decryptor);
        }

        // A frame counts when either of its two samples has pressure.
        static bool IsValidFrame(BioBlock decryptedblock) => (decryptedblock.Z1 != 0) || (decryptedblock.Z2 != 0);
    }
}
