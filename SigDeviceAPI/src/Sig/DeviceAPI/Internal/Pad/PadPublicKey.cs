/*
 * Provides one extension method that reads a device's public key for a given cryptoId from
 * transfer RAM and returns it as an Option.
 */
namespace Sig.DeviceAPI.Internal.Pad
{
    using Sig.CustomExtensions;
    using Sig.DeviceCom;

    using LanguageExt;
    using LanguageExt.UnsafeValueAccess;

    using NLog;

    using static LanguageExt.Prelude;

    internal static class PadPublicKey
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Optional turns a null read into None, and Bind then passes any bytes to
        /// NoneIfFilledWithZeroes, which can also give None.
        /// </summary>
        internal static Option<byte[]> GetPublicKey(this Device devInfo, byte cryptoId) => Optional(BinaryReader.ReadTransferRam(devInfo, cryptoId, 2))
            .Bind(d => d.NoneIfFilledWithZeroes());
    }
}
