using LanguageExt;
using Sig.CustomExtensions;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal
{
    internal static partial class SignatureDevice
    {
        /// <summary>
        /// Signature modes start with parameter 1; the simple dialog has its own command ('m').
        /// </summary>
        internal static Option<TPadResponseData> ChangePadMode(Device device, PadMode mode) =>
            mode == PadMode.SimpleDialog
                ? HidCommander.SendAndWaitForCommandResponse(device, new TPadCommandChangeMode { Command = (byte)TPadCommand.SimpleDialog, Mode = (byte)'m', ModeParameter = 1 })
                : Command.Of(new TPadCommandChangeMode { Command = (byte)TPadCommand.ChangeMode, Mode = (byte)mode, ModeParameter = 1 })
                    .Bind(c => HidCommander.SendAndWaitForResponseAndMode(device, c));

        static Option<HashDialogButton> GetHashDialogButtonWithGetUserInput(Device device) =>
            HidCommander.Query<TPadDefaultCommand, GetUserInputResponse>(device, new TPadDefaultCommand { Command = (byte)TPadCommand.GetUserInput })
                .Filter(r => r.Result == RETVAL.SUCCESS)
                .Bind(r => ToHashDialogButton(r.UserInput));

        /// <summary>
        /// The pad keeps the AES key of the biometric data encrypted for this hash; the result
        /// reads it on demand.
        /// </summary>
        internal static Either<Error, EncryptedAesKey> SetPrelimDocHashWithPad(Device device, byte cryptoId, byte[] hash)
        {
            var error = HidCommander.SendAndGetError(device, new TPadSetBufferedOption
                { Command = (byte)TPadCommand.SetPreliminaryDocHash, CryptoId = cryptoId, DataLength = (ushort)hash.Length, DataByteArray = hash.ZeroPadding(58) });
            if (error != Error.SUCCESS) return error;
            return new EncryptedAesKey(() => device.GetEncryptedAesKey(cryptoId));
        }
    }
}
