/*
 * Reads the pad's notary public key from transfer RAM; a null read, or a buffer that
 * NoneIfFilledWithZeroes rejects, gives None.
 */
using Sig.DeviceCom;
using LanguageExt;
using static LanguageExt.Prelude;
using static Sig.CustomExtensions.ByteArrayEx;

namespace Sig.DeviceAPI.Internal.Pad
{
static class PadNotaryKey
    {
        internal static Option<byte[]> GetNotaryPublicKey(Device device, byte cryptoId) =>
            Optional(BinaryReader.ReadTransferRam(device, cryptoId, 2))
                .Bind(d => d.NoneIfFilledWithZeroes());
    }
}
