using Sig.CustomExtensions;
using Sig.DeviceCom;
using SkiaSharp;

namespace Sig.DeviceAPI.Internal.Pad
{
    class Palette
    {
    }
}
