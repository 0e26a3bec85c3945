/*
 * Exposes two pad configuration variables as string properties. Every get and set goes straight to
 * PadConfigVar under a fixed variable name, so no value is cached here.
 */
using Sig.DeviceAPI;
using Sig.Driver.Pad;

namespace Sig.Driver
{
    internal class DeviceConfigVariable : IConfigVariable
    {
        public string Orientation
        {
            get => PadConfigVar.Get("so.pad.controller.orientation");
            set => PadConfigVar.Set("so.pad.controller.orientation", value);
        }

        public string Brightness
        {
            get => PadConfigVar.Get("so.pad.Brightness");
            set => PadConfigVar.Set("so.pad.Brightness", value);
        }
    }
}
