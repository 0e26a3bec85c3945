/*
 * Sends a ready-built brightness command and returns the pad's result, or GENERAL_FAILURE without
 * a reply.
 */
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class PadBrightness
    {
        static Error ExecuteBrightnessCommand(Device device, TPadCommandChangeMode command) =>
            HidCommander.SendAndGetError(device, command);
    }
}
