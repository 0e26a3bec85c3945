/*
 * Fixed byte layout for one report passed to ProcessBiometricImage, holding two coordinate and
 * pressure sample sets and a bitmap chunk.
 */
using System.Runtime.InteropServices;

namespace Sig.Driver;

/// <summary>
/// Pack = 1 drops padding, giving 65 bytes with the 40-byte array.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct THIDReport03
{
    public byte   reserved;
    public byte   ID;
    public byte   PacketCounter;
    public ushort LineNum1;
    public ushort XPos1;
    public ushort YPos1;
    public ushort ZPressure1;
    public ushort LineNum2;
    public ushort XPos2;
    public ushort YPos2;
    public ushort ZPressure2;
    public ushort AddrOfBitmap;
    public byte   BitmapDataLen;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst=40)]
    public byte[] BitmapData;
    public byte   IsValid;
    public byte   unuseddata1;
    public byte   unuseddata2;
}
