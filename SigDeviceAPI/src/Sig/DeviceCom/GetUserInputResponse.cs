/*
 * Overlays the first 4 reply bytes; UserInput is the byte at offset 3, right after Result.
 */
namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct GetUserInputResponse
{
    internal byte Extra;
    internal byte Command;
    internal byte Result;
    internal byte UserInput;
}
