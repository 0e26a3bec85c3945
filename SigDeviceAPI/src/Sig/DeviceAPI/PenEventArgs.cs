// ReSharper disable once CheckNamespace
namespace Sig.DeviceAPI;

/// <summary>
/// Every field is readonly and set once by a constructor.
/// </summary>
public class PenEventArgs
{
    public readonly int Y;
    public readonly int X;
    public readonly PenEventType PenEventType;

    public PenEventArgs(int x, int y, PenEventType penEventType)
    {
        Y = y;
        X = x;
        PenEventType = penEventType;
    }

    /// <summary>
    /// Casts z straight to PenEventType without checking it, so byte values that are not enum
    /// members pass through unchanged.
    /// </summary>
    public PenEventArgs(int x, int y, byte z)
    {
        Y = y;
        X = x;
        PenEventType = (PenEventType)z;
    }
}
