/*
 * Marshals to 55 bytes: Substatus, Submode, two reserved bytes, then the 51-byte pen state from
 * offset 4, which is report byte 7 when read from PayLoad.
 */
namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseSimpleDialogModeState
{
    internal byte Substatus;
    internal byte Submode;
    internal UInt16 Reserved;
    internal TPadResponseSimpleDialogGetPenState touchevent;
}
