/*
 * HID report with the same header and two pen samples as THIDReport02, followed by a bitmap chunk
 * with address, length byte and a fixed 40-byte data block, then a validity byte;
 * ProcessReport3Image consumes it.
 */
using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Internal
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct THIDReport03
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
        public ushort AddrOfBitmap;
        public byte BitmapDataLen;
        /// <summary>
        /// SizeConst fixes the inline array at 40 bytes, so the packed size is 3 + 16 (8 ushorts) +
        /// 2 + 1 + 40 + 3 = 65 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
        public byte[] BitmapData;
        public byte IsValid;
        public byte unuseddata1;
        public byte unuseddata2;
    }
}
