/*
 * Buffers to clear, where BothBuffer 3 is CurrentBuffer | ShadowBuffer. ShadowBuffer is 2 here but
 * 0 in SelectBuf, so don't cast between the two enums.
 */
namespace Sig.DeviceAPI
{
    public enum SelectBufClearOption
    {
        CurrentBuffer = 1,
        ShadowBuffer = 2,
        BothBuffer = 3
    }
}
