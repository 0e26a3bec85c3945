/*
 * Pad buttons by numeric code; Unknown is zero, which is also the default of an unset field, and
 * Rotate and Rotate90 are separate codes.
 */
namespace Sig.DeviceAPI
{
    public enum ButtonKind {
        Unknown = 0,
        Rotate = 1,
        Next = 2,
        Prev = 3,
        Ok = 4,
        Repeat = 5,
        Cancel = 6,
        ZoomIn = 7,
        ZoomOut = 8,
        StartSignature = 9,
        Rotate90 = 10
    }
}
