/*
 * Read-only pixel and millimetre sizes of the display and touch area, plus serial number and free
 * RAM; the obsolete DevHardware struct points here.
 */
namespace Sig.DeviceAPI
{
    public interface IHardware
    {
        string SerialNumber { get; }
        int DisplayWidth { get; }
        int DisplayHeight { get; }
        double DisplayWidthInmm { get; }
        double DisplayHeightInmm { get; }
        int DisplayWidthSansButtonBar { get; }
        int DisplayHeightSansButtonBar { get; }
        int TouchWidth { get; }
        int TouchHeight { get; }
        int FreeRAMSize { get; }
    }
}
