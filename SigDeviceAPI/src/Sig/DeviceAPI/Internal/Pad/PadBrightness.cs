/*
 * Sends brightness commands as TPadCommandChangeMode structs through ExecuteBrightnessCommand. Set
 * sends command 120 with the value in Mode, Reset is Set with 0, and Persist sends command 122
 * with Mode and ModeParameter at zero.
 */
using static Sig.DeviceCom.HidCommander;
using NLog;
using Sig.DeviceCom;
using Sig.DeviceAPI.Helper;
using static Sig.DeviceAPI.Internal.Pad.ModeSwitch;
using static Sig.DeviceAPI.Internal.Pad.ConfigMode;
using LanguageExt;
using TR = Sig.DeviceCom.TPadResponseData;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class PadBrightness
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static Error Set(Device devInfo, byte value)
        {
            // default zeroes every field of the struct before Command, Mode and ModeParameter are
            // set.
            TPadCommandChangeMode commandStruct = default;
            commandStruct.Command = 120;
            commandStruct.Mode = value;
            commandStruct.ModeParameter = 0;

            return ExecuteBrightnessCommand(devInfo, commandStruct);
        }

        internal static Error Reset(Device devInfo)
        {
            return Set(devInfo, 0);
        }

        internal static Error Persist(Device devInfo)
        {
            TPadCommandChangeMode commandStruct = default;
            commandStruct.Command = 122;
            commandStruct.Mode = 0;
            commandStruct.ModeParameter = 0;

            return ExecuteBrightnessCommand(devInfo, commandStruct);
        }
    }
}
