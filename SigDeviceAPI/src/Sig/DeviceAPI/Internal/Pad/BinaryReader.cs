/*
 * Builds a transfer-RAM reader for a device and uses it to fetch one block of data identified by a
 * crypto id and a data kind. Both methods hold the device lock. C# locks are re-entrant, so
 * ReadTransferRam can call Of while holding the same lock without deadlocking.
 */
using LanguageExt;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class BinaryReader
    {
        internal static WelrarenComBinaryReader Of(Sig.DeviceCom.Device device, byte cryptoId)
        {
            lock (device.GetLock())
            {
                // If firmware support can't be determined, the reader is built as if TRAM
                // addressing were unsupported.
                var isTRamAddressingSupported = FirmwareVersion.IsTRamAddressingSupported(device)
                                                    .IfNone(false);

                // NaturaSignPadV1 devices get no reader, and callers must handle the null.
                if (device.IsNaturaSignPadV1())
                    return null;

                return WelrarenComBinaryReader.Of(
                    device, 
                    isTRamAddressingSupported,
                    cryptoId
                    );
            }
        }

        internal static byte[] ReadTransferRam(this Sig.DeviceCom.Device device, byte cryptoId, byte dataKind)
        {
            lock (device.GetLock())
            {
                var reader = BinaryReader.Of(device, cryptoId);
                // A null reader gives a length of -1, so the check below covers both a missing
                // reader and a read of zero bytes.
                var dataLen = reader?.ReadData(dataKind) ?? -1;

                if (dataLen <= 0)
                    return null;

                return reader?.ToArray();
            }
        }
    }
}
