/*
 * Fixed byte layout of a HID report that carries two pen samples, each with line number, X, Y and
 * pressure, followed by a checksum.
 */
using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Internal
{
    /// <summary>
    /// Pack = 1 removes padding so the struct maps byte for byte onto the report: 3 bytes, 9
    /// ushorts (18 bytes) and 1 byte, 22 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct THIDReport02
    {
        public byte reserved;
        public byte ID;
        public byte PacketCounter;
        public ushort LineNum1;
        public ushort XPos1;
        public ushort YPos1;
        public ushort ZPressure1;
        public ushort LineNum2;
        public ushort XPos2;
        public ushort YPos2;
        public ushort ZPressure2;
        public ushort Checksum;
        public byte unuseddata2;
    }
}
