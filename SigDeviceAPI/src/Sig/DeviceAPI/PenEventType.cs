/*
 * Pen contact state in pen events: PenUp is 0 and PenDown is 1.
 */
namespace Sig.DeviceAPI
{
    public enum PenEventType
    {
        PenUp = 0,
        PenDown = 1, 
    }
}
