/*
 * Defines the delegates and numeric identifiers for a remote command protocol. PacketType tells
 * apart a command from event and result callbacks. TFunctionID numbers each remotely callable
 * function, from 0 to 61 without gaps. Many of its names match the native delegate types in
 * EnumSopadcom.
 */
namespace Sig.DeviceCom.Remote
{
  internal delegate void Callback(Reply reply);
  /// <summary>
  /// Returning LanguageExt.Unit rather than void lets a handler be used as an expression that
  /// yields a value.
  /// </summary>
  internal delegate LanguageExt.Unit Receive(byte[] response);
  internal delegate LanguageExt.Unit ReceiveNext();

  /// <summary>
  /// The three values separate a command sent out from the two kinds of callback packet that can
  /// come back.
  /// </summary>
  internal enum PacketType
  {
    TYP_COMMAND          = 0,
    TYP_EVENT_CALL_BACK   = 1,
    TYP_RESULT_CALL_BACK = 2
  }
  /// <summary>
  /// Because these ids are sent as numbers, changing or reusing a value breaks the match with the
  /// other side; new entries go after 61.
  /// </summary>
  internal enum TFunctionID
  {
    FNC_UNKNOWN                          = 0,
    FNC_SayHello                         = 1,
    FNC_GetDeviceCount                   = 2,
    FNC_EnumerateDevicesStart            = 3,
    FNC_EnumerateDevicesNext             = 4,
    FNC_GetSerialNumber                  = 5,
    FNC_GetProductId                     = 6,
    FNC_GetProductName                   = 7,
    FNC_GetVendorId                      = 8,
    FNC_GetVendorName                    = 9,
    FNC_GetUsbVersion                    = 10,
    FNC_GetUsedTransportProtocol         = 11,
    FNC_SetUsedTransportProtocol         = 12,
    FNC_GetBytesToSend                   = 13,
    FNC_GetEndPointCount                 = 14,
    FNC_GetFeatureReportSize             = 15,
    FNC_SetBulkFeature                   = 16,
    FNC_SetFeature                       = 17,
    FNC_GetFeature                       = 18,
    FNC_WriteFile                        = 19,
    FNC_ReadFile                         = 20,
    FNC_TriggerOnDeviceArrivedEvents     = 21,
    FNC_SetDataReceivingEnabled          = 22,
    FNC_GetDataPacketsAvailable          = 23,
    FNC_FlushDataPackets                 = 24,
    FNC_TranslateErrorCode               = 25,
    FNC_Deinitialize                     = 26,
    FNC_Initialize                       = 27,
    FNC_IsInitialized                    = 28,
    FNC_GetExceptionType                 = 29,
    FNC_GetExceptionCode                 = 30,
    FNC_GetExceptionName                 = 31,
    FNC_GetExceptionMessage              = 32,
    FNC_SetLoggingCallBackProcedure      = 33,
    FNC_LogDeviceStatistics              = 34,
    FNC_SetOnDataReceivedHandler         = 35,
    FNC_SetOnDeviceArrivedHandler        = 36,
    FNC_SetOnDeviceRemovedHandler        = 37,
    /// <summary>
    /// From here through 43 the ids name callbacks rather than commands, matching the event and
    /// result packet types.
    /// </summary>
    FNC_OnLoggingCallBackProcedure       = 38,
    FNC_OnDataReceivedHandler            = 39,
    FNC_OnDeviceChangedHandler           = 40,
    FNC_OnDeviceArrivedHandler           = 41,
    FNC_OnDeviceRemovedHandler           = 42,
    FNC_OnEventDataCollection            = 43,
    FNC_WriteFileBuffer                  = 44,
    FNC_ReadFileBuffer                   = 45,
    FNC_SendSspMessage                   = 46,
    FNC_ReceiveSspMessage                = 47,
    FNC_AddComDevice                     = 48,
    FNC_GetRegistrationState             = 49,
    FNC_ReloadSopadcomDLL                = 50,
    FNC_SetTCPConnectionOptions          = 51,
    FNC_GetDllVersion                    = 52,
    FNC_SetFeatureAndWaitForResponse     = 53,
    FNC_SetFeatureAndWaitForModeState    = 54,
    FNC_SendAndReceiveSspMessage         = 55,
    FNC_CopyAndReadFromTransferRam       = 56,
    FNC_OnCaptureResult                  = 57,
    FNC_OnCaptureErrorStr                = 58,
    FNC_OnCaptureResultWithScore         = 59,
    /// <summary>
    /// The two remote-interface ids close the range at 61.
    /// </summary>
    FNC_RemoteInterface_RemoteConnect    = 60,
    FNC_RemoteInterface_RemoteDisconnect = 61
  }
}
