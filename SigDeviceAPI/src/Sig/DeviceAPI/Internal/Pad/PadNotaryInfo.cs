/*
 * Reads the pad's notary information from transfer RAM for a crypto ID and returns it either as
 * raw bytes or as ISO-8859-1 text (code page 28591). A null read becomes None.
 */
using System;
using Sig.DeviceCom;
using LanguageExt;
using static System.BitConverter;
using static LanguageExt.Prelude;
using static System.Text.Encoding;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class PadNotaryInfo
    {
        internal static Option<byte[]> GetNotaryInfo(this Device devInfo, byte cryptoId) =>
            Optional(BinaryReader.ReadTransferRam(devInfo, cryptoId, 4));

        internal static Option<string> GetNotaryInfoAsISO88591EncodedText(this Device devInfo, byte cryptoId) =>
            GetNotaryInfo(devInfo, cryptoId).Map(ToISO88591String);

        private static string ToISO88591String(byte[] array) =>
            GetEncoding(28591).GetString(array);
    }
}
