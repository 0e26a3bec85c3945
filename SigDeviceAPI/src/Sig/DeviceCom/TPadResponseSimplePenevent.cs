/*
 * A 5-byte touch point: x and y as UInt16, then a one-byte z value.
 */
namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseSimplePenevent
{
    internal UInt16 touchevent_XVal;
    internal UInt16 touchevent_YVal;
    internal Byte touchevent_ZVal;
}
