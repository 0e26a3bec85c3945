using NLog;
using Sig.DeviceAPI.Internal.Crypto;
using Sig.DeviceCom;
using Sig.CustomExtensions;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class UnlockPadEx
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The admin key goes to the pad as ASCII; WRONG_ADMINKEY when it does not match.
        /// </summary>
        internal static Error UnlockPad(Device device, string adminKey) =>
            HidCommander.SendAndGetError(device, new TPadCommandUnlockPad
                { Command = (byte)TPadCommand.UnlockPad, keylen = (ushort)adminKey.Length, key = adminKey.ToAscii(32) });
    }

}
