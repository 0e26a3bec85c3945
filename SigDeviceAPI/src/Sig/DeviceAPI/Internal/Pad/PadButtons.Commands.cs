using LanguageExt;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class PadButtons
    {
        /// <summary>
        /// Shows or hides one D4 button (codes 200 to 209) of a pad without SSP messaging.
        /// </summary>
        static Unit SetD4Button(Device device, int d4Code, bool enabled)
        {
            HidCommander.SendAndGetError(device, new TPadCommandChangeMode
                { Command = (byte)TPadCommand.SetD4Button, Mode = (byte)d4Code, ModeParameter = (byte)(enabled ? 1 : 0) });
            return unit;
        }
    }
}
