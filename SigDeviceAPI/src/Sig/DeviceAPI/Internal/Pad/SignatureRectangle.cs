/*
 * Sets the signature rectangle with defaults: the flag false, both trailing numbers 0 and the
 * option SetBeginOfSigArea.
 */
using NLog;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class SignatureRectangle
    {
        #region Fields

        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        #endregion

        internal static bool Set(Device device, int XStart, int YStart, int width, int height) => Set(device, XStart, YStart, width, height, false, 0, 0, SignRectOption.SetBeginOfSigArea);

    }
}
