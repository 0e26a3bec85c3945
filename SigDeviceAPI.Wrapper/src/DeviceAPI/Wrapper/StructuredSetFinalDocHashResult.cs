using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Wrapper;

/// <summary>
/// Filled by its constructor; the private fields keep the native order of error, then
/// buttonClicked, then buttonKind.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct StructuredSetFinalDocHashResult
{
    private readonly int error;

    private readonly int buttonClicked;

    private readonly int buttonKind;

    internal StructuredSetFinalDocHashResult(int error, int buttonClicked, int buttonKind) =>
        (this.error, this.buttonClicked, this.buttonKind) = (error, buttonClicked, buttonKind);
}
