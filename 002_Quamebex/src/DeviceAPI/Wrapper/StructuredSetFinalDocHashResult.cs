using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Wrapper;

/// <summary>
/// Filled only by marshalling; the private fields keep the native order of error, then
/// buttonClicked, then buttonKind.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct StructuredSetFinalDocHashResult
{
    private readonly int error;

    private readonly int buttonClicked;

    private readonly int buttonKind;
}
