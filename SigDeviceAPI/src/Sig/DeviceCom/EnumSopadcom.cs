/*
 * Declares the fixed enum values, packed message headers and stdcall delegate types needed to
 * call, and be called back by, native device-communication exports. Most call delegates return a
 * uint status and hand their actual result back through a trailing ref uint reply. Text results
 * come back through a caller-supplied buffer pointer and its size. The void-returning delegates
 * are callback shapes that the Set…Handler and RegisterLoggingCallBackProcedure delegates pass to
 * native code as function pointers, together with an opaque user-specific pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.DeviceCom
{
  internal enum TSspCompatibilityProtocol
  {
    SCP_GET_FEATURE_REQUEST  = 0,
    SCP_GET_MAX_PAYLOAD_SIZE = 1
  }

  /// <summary>
  /// With Pack=1 this header is eight bytes: a 4-byte Length, then the enum, which is stored as a
  /// 4-byte int because no underlying type is given.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct TSspHeaderCompatibility
  {
    internal uint Length;
    internal TSspMessageCompatibilityType MessageCompatibilityType;
  }

  /// <summary>
  /// Two 4-byte uints with no padding make this header eight bytes.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, Pack = 1)]
  internal struct TSspHeaderSsp
  {
    internal uint Length;
    internal uint ComponentId;
  }

  internal enum TSspMessageCompatibilityType
  {
    SMCT_DATA     = 0,
    SMCT_BIO_DATA = 1
  }

  internal enum TSspMessageType
  {
    SMT_SSP         = 0,
    SMT_COMPATIBILITY = 1
  }

  /// <summary>
  /// The attribute makes a delegate of this type use the stdcall convention whenever it crosses to
  /// or from native code; every delegate in this file except WriteBuffer carries it.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalDeinitialize();

  /// <summary>
  /// Shares its exact signature with the EnumerateDevicesStart and GetDeviceCount delegates, so
  /// only the function pointer a delegate is bound to tells them apart.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalEnumerateDevicesNext(ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalEnumerateDevicesStart(ref uint reply);

  /// <summary>
  /// Device and endpoint arrive as plain uint values, and only the status return comes back;
  /// nothing is written back to the caller.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalFlushDataPackets(uint   p_device, uint p_endPointId);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetDataPacketsAvailable(uint p_device, uint p_endPointId,
                                                                ref uint p_result);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetDeviceCount(ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetEndPointCount(uint p_device, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetExceptionCode(uint p_exceptionHandle, ref uint reply);

  /// <summary>
  /// p_resulText is the address of an unmanaged buffer of p_resultTextSize bytes for the native
  /// side to write into, so the caller must allocate it before the call and read it afterwards.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetExceptionMessage(uint p_exceptionHandle, nint p_resulText,
                                                            int p_resultTextSize,
                                                            ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetExceptionName(uint p_exceptionHandle, nint p_resulText,
                                                         int p_resultTextSize, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetExceptionType(uint p_exceptionHandle, nint p_resulText,
                                                         int p_resultTextSize, ref uint reply);

  /// <summary>
  /// The same pointer-and-length pair is used in both directions: GetFeature and ReadFile fill
  /// p_dst, while SetFeature and WriteFile read p_src.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetFeature(uint p_device, uint p_endPointId, nint p_dst,
                                                   uint p_dstLength, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetProductId(uint p_device, uint p_endPointId, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetProductName(uint p_device, uint p_endPointId,
                                                       nint p_resulText, int p_resultTextSize,
                                                       ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetSerialNumber(uint p_device, nint p_resulText,
                                                        int p_resultTextSize, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetUsbVersion(uint p_device, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetVendorId(uint p_device, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalGetVendorName(uint p_device, nint p_resulText,
                                                      int p_resultTextSize, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalInitialize();

  /// <summary>
  /// Unlike the other calls this returns bool, which by default marshals as a 4-byte Win32 BOOL,
  /// not as a single byte.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate bool TStaticExternalIsInitialized();

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalLogDeviceStatistics(uint p_device);

  /// <summary>
  /// LPStr makes the marshaler turn the native null-terminated ANSI text into a managed string
  /// before the callback body runs.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate void TStaticExternalLoggingCallBackProcedure(nint p_userSpecific,
                                                                 [MarshalAs(UnmanagedType.LPStr)]
                                                                 string logText);

  /// <summary>
  /// p_data is a raw address; managed code must copy p_dataLength bytes from it to use the payload.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate void TStaticExternalOnDataReceivedHandler(nint p_userSpecific, uint p_device,
                                                              uint p_endPointId, nint p_data,
                                                              uint p_dataLength);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate void TStaticExternalOnDeviceChangedHandler(nint p_userSpecific, uint p_device);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalReadFile(uint p_device, uint p_endPointId, nint p_dst,
                                                 uint p_dstLength, ref uint reply);

  /// <summary>
  /// Takes an endpoint mask in place of the single endpoint id that ReadFile takes; WriteFileBuffer
  /// follows the same pattern.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalReadFileBuffer(uint p_device, uint p_endPointMask,
                                                       nint p_dst, uint p_dstLength, ref uint reply);

  /// <summary>
  /// The extra timeOut argument sits before reply; its unit is not set here.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalReceiveSspMessage(uint p_device, uint p_endPointId,
                                                          nint p_dst, uint p_dstLength, uint timeOut,
                                                          ref uint reply);

  /// <summary>
  /// FunctionPtr hands native code a pointer to the managed delegate; the delegate must stay
  /// referenced for as long as native code may call it, or the garbage collector can reclaim it.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalRegisterLoggingCallBackProcedure
    (nint p_userSpecific, [MarshalAs(UnmanagedType.FunctionPtr)]
     TStaticExternalLoggingCallBackProcedure p_callback);

  /// <summary>
  /// Takes an input pointer as well as an output buffer, so both sides of the call are unmanaged
  /// memory.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalSayHello(nint p_someText, nint p_resulText,
                                                 int p_resultTextSize, ref uint reply);

  /// <summary>
  /// Returns only a status; the EX variant below adds a ref uint reply for a result.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalSendSspMessage(uint p_device, uint p_endPointId,
                                                       nint p_src, uint p_srcLength);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalSendSspMessageEX(uint p_device, uint p_endPointId,
                                                         nint p_src, uint p_srcLength, ref uint reply);

  /// <summary>
  /// The enable switch is passed as a uint, not a bool.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalSetDataReceivingEnabled(uint p_device,
                                                                uint p_endPointId, uint p_enabled);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalSetFeature(uint p_device, uint p_endPointId, nint p_src,
                                                   uint p_srcLength, ref uint reply);

  /// <summary>
  /// p_userSpecific is stored with the callback and comes back as the first argument of every
  /// OnDataReceived call.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalSetOnDataReceivedHandler(uint p_device, uint p_endPointId,
                                                                 nint p_userSpecific,
                                                                 [MarshalAs(UnmanagedType.FunctionPtr)]
                                                                 TStaticExternalOnDataReceivedHandler p_callback);

  /// <summary>
  /// Arrival and removal registration share the same callback type, so a single OnDeviceChanged
  /// method can serve both when bound to two delegates.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalSetOnDeviceArrivedHandler
    (nint p_userSpecific, [MarshalAs(UnmanagedType.FunctionPtr)] TStaticExternalOnDeviceChangedHandler p_callback);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalSetOnDeviceRemovedHandler
    (nint p_userSpecific, [MarshalAs(UnmanagedType.FunctionPtr)] TStaticExternalOnDeviceChangedHandler p_callback);

  /// <summary>
  /// The buffer size here is a uint, where the other text calls take an int.
  /// </summary>
  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalTranslateErrorCode(uint erorrCode, nint resulText,
                                                           uint resultTextSize, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalTriggerOnDeviceArrivedEvents();

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalWriteFile(uint p_device, uint p_endPointId, nint p_src,
                                                  uint p_srcLength, ref uint reply);

  [UnmanagedFunctionPointer(CallingConvention.StdCall)]
  internal delegate uint TStaticExternalWriteFileBuffer(uint p_device, uint p_endPointMask,
                                                        nint p_src, uint p_srcLength, ref uint reply);

  internal enum TTransferState
  {
    horkNone              = 0,
    horkTransferRamReceived = 1,
    horkPackageLost        = 2
  }

  /// <summary>
  /// UTP_UNKNOWN is 255, the largest value a single byte can hold.
  /// </summary>
  internal enum TTransportProtocol
  {
    UTP_OLD     = 0,
    UTP_UHT     = 1,
    UTP_UNKNOWN = 255
  }

  /// <summary>
  /// Carries no calling-convention attribute, so it is a managed-only callback taking a byte array
  /// and reporting success as bool.
  /// </summary>
  internal delegate bool WriteBuffer(byte[] buffer);
}
