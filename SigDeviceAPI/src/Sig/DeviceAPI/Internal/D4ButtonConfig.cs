/*
 * A button configuration that can be created only through Of, which sets the kind and the enabled
 * flag.
 */
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal;

class D4ButtonConfig : ButtonConfig
{
    D4ButtonConfig(ButtonKind kind) : base(kind) {}

    internal static D4ButtonConfig Of(ButtonKind kind, bool enabled)
    {
        return new D4ButtonConfig(kind)
        {
            Enabled = enabled,
        };
    }
}
