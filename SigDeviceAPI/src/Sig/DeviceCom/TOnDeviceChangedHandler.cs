/*
 * A StdCall native callback that receives a single UInt32 device value.
 */
namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate void TOnDeviceChangedHandler(UInt32 p_device);
