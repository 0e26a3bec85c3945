/*
 * A StdCall native callback; p_data points to p_dataLength bytes of native memory, which must be
 * copied into managed memory before use as a Byte[].
 */
namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate void TOnDataReceivedHandler(UInt32 p_device, UInt32 p_endPointId, IntPtr p_data, UInt32 p_dataLength);
