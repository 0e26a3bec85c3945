/*
 * Marshals to 5 bytes: a one-byte MessageId followed by a UInt32 Strategy.
 */
namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct SignPadProtocolSoftReset
{
  internal Byte MessageId;
  internal UInt32 Strategy;
}
