/*
 * Marshals to 23 bytes: the header, a SubCommand byte, then a fixed 20-byte ResourceName;
 * Command.Of pads it to 65 bytes.
 */
namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct TPadCommandSimpleDialogSetExistingSOF{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte SubCommand;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] ResourceName; 
  }
