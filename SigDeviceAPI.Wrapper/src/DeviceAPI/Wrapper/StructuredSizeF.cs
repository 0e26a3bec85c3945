/*
 * Holds the same width-then-height sequential pair as the integer size, but as doubles for
 * fractional values.
 */
using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Wrapper;

[StructLayout(LayoutKind.Sequential)]
public struct StructuredSizeF
{
    private readonly double width;
    private readonly double height;

    internal StructuredSizeF(double width, double height) => (this.width, this.height) = (width, height);
}
