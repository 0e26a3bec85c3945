/*
 * Packs a width and then a height into two sequential int fields, set only through the internal
 * constructor.
 */
using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Wrapper;

[StructLayout(LayoutKind.Sequential)]
public struct StructuredSize
{
    private readonly int width;
    private readonly int height;

    internal StructuredSize(int width, int height) => (this.width, this.height) = (width, height);
}
