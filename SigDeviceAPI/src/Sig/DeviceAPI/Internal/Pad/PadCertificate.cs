using LanguageExt;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    /// <summary>
    /// Reads the pad certificate for a crypto id from transfer RAM as data kind 3, and returns null
    /// when no data was read.
    /// </summary>
    static class PadCertificate
    {
        internal static byte[] GetCertificate(this Sig.DeviceCom.Device device, byte cryptoId) =>
            BinaryReader.ReadTransferRam(device, cryptoId, 3);
    }
}
