/*
 * Declares internal contracts and protocol definitions with no executable logic. Two interfaces
 * describe pixel access to a bitmap and processing of biometric reports into signature images. The
 * Sig.DeviceCom namespace holds enums for packet kinds, device result codes and function
 * identifiers, plus a packed struct carrying a user state value. TErrorCode assigns explicit
 * numbers, whereas PacketType and TFunctionID number their members implicitly from 0, so inserting
 * or reordering members there shifts every later value.
 */
using System;
using System.Runtime.InteropServices;
using Sig.DeviceCom;
using LanguageExt;
using static LanguageExt.Prelude;
using System.Drawing;

namespace Sig.DeviceAPI.Internal
{
	/// <summary>
	/// Pixel read and write by coordinates, alongside the size and the Bitmap the implementation
	/// exposes.
	/// </summary>
	internal interface IDirectBitmap
	{
		Bitmap Bitmap { get; }
		int Width { get; }
		int Height { get; }
		Color GetPixel(int x, int y);
		void SetPixel(int x, int y, Color colour);
	}

	/// <summary>
	/// Only the shape is declared here: ProcessBiometricImage takes a THIDReport03 and returns an
	/// int, and the remaining members expose the resulting images, a redraw, a notification event
	/// and drawing settings.
	/// </summary>
	internal interface ImageProcessor
	{
		int ProcessBiometricImage(THIDReport03 r);
		event Action NewPointsAssigned;
		Bitmap SignatureImage { get; }
		Bitmap CroppedSignatureImage { get; }
		void Redraw();
		double RadialFactor { get; set; }
		Color LineColor { get; set; }
	}

}

namespace Sig.DeviceCom
{

	/// <summary>
	/// Implicit values 0, 1 and 2 in declaration order.
	/// </summary>
	internal enum PacketType
	{
		TYP_COMMAND,
		TYP_EVENT_CALL_BACK,
		TYP_RESULT_CALL_BACK,
	}

	/// <summary>
	/// Codes run mostly consecutively in hex, but 0x2C has no member and DeviceNotConnected sits at
	/// 0x66 outside the run; casting an unlisted int such as 0x2C yields a value with no name.
	/// RETVAL_SUCCESS is 0 and so also the enum's default.
	/// </summary>
	internal enum TErrorCode
	{
		RETVAL_SUCCESS = 0x000,
		RETVAL_WRITE_OUTSIDE_RAM = 0x001,
		RETVAL_READ_OUTSIDE_RAM = 0x002,
		RETVAL_WRONG_SEKTOR = 0x003,
		RETVAL_FLASH_FAILURE = 0x004,
		RETVAL_FUNCTION_NOT_IMPLEMENTED = 0x005,
		RETVAL_WRONG_HASH = 0x006,
		RETVAL_IN_RROGRESS = 0x007,
		RETVAL_INVALID_SECTOR = 0x008,
		RETVAL_SECTOR_READ_PROTECTED = 0x009,
		RETVAL_SECTOR_WRITE_PROTECTED = 0x00A,
		RETVAL_SECTOR_ERASE_PROTECTED = 0x00B,
		RETVAL_WRITE_OUTSIDE_SECTOR = 0x00C,
		RETVAL_READ_OUTSIDE_SECTOR = 0x00D,
		RETVAL_ADMINKEY_SET = 0x00E,
		RETVAL_ADMINKEY_NOT_SET = 0x00F,
		RETVAL_ADMINKEY_ALREADY_SET = 0x010,
		RETVAL_WRONG_ADMINKEY = 0x011,
		RETVAL_PAD_IS_LOCKED = 0x12,
		RETVAL_PRE_DOCHASH_NOT_SET = 0x013,
		RETVAL_FINAL_DOCHASH_NOT_SET = 0x014,
		RETVAL_AESCONTEXT_NOT_SET = 0x015,
		RETVAL_THERE_IS_NO_SIGNBMP = 0x016,
		RETVAL_NOT_IN_SIGNATURE_MODE = 0x017,
		RETVAL_RSA_ENCRYPTION_FAILED = 0x018,
		RETVAL_RSA_CHECK_PUBKEY_FAILED = 0x019,
		RETVAL_PADMODE_IS_ALREADY_SET = 0x01A,
		RETVAL_SWITCHMODE_NOT_ALLOWED = 0x01B,
		RETVAL_INVALID_ADDRESS = 0x01C,
		RETVAL_FILE_ALREADY_OPEN = 0x01D,
		RETVAL_FOPEN_FAILED = 0x01E,
		RETVAL_FILE_NOT_OPEN = 0x01F,
		RETVAL_FCLOSE_FAILED = 0x020,
		RETVAL_DELETE_FAILED = 0x021,
		RETVAL_FILE_READ_FAILED = 0x022,
		RETVAL_NO_DIRECTORY_ENTRY = 0x023,
		RETVAL_DIFFRENT_LENGTH_WRITTEN = 0x024,
		RETVAL_OUT_OF_MEMORY = 0x025,
		RETVAL_FORMAT_FAILED = 0x026,
		RETVAL_NOT_IN_CONFIGURATION_MODE = 0x027,
		RETVAL_ACTION_NOT_ALLOWED = 0x028,
		RETVAL_INVALID_VALUE = 0x029,
		RETVAL_COMMAND_NOT_IMPLEMENTED = 0x02A,
		RETVAL_GENERAL_FAILURE = 0x2B,
		RETVAL_HID_STREAM_FAILURE = 0x2D,
		RETVAL_UNKNOWN_ERROR = 0xFF,
		DeviceNotConnected = 0x66
	}

	/// <summary>
	/// FNC_UNKNOWN is 0 and therefore the default value; each later member is one more than the
	/// previous.
	/// </summary>
	internal enum TFunctionID
	{
		FNC_UNKNOWN,
		FNC_SayHello,
		FNC_GetDeviceCount,
		FNC_EnumerateDevicesStart,
		FNC_EnumerateDevicesNext,
		FNC_GetSerialNumber,
		FNC_GetProductId,
		FNC_GetProductName,
		FNC_GetVendorId,
		FNC_GetVendorName,
		FNC_GetUsbVersion,
		FNC_GetUsedTransportProtocol,
		FNC_SetUsedTransportProtocol,
		FNC_GetBytesToSend,
		FNC_GetEndPointCount,
		FNC_GetFeatureReportSize,
		FNC_SetBulkFeature,
		FNC_SetFeature,
		FNC_GetFeature,
		FNC_WriteFile,
		FNC_ReadFile,
		FNC_TriggerOnDeviceArrivedEvents,
		FNC_SetDataReceivingEnabled,
		FNC_GetDataPacketsAvailable,
		FNC_FlushDataPackets,
		FNC_TranslateErrorCode,
		FNC_Deinitialize,
		FNC_Initialize,
		FNC_IsInitialized,
		FNC_GetExceptionType,
		FNC_GetExceptionCode,
		FNC_GetExceptionName,
		FNC_GetExceptionMessage,
		FNC_SetLoggingCallBackProcedure,
		FNC_LogDeviceStatistics,
		FNC_SetOnDataReceivedHandler,
		FNC_SetOnDeviceArrivedHandler,
		FNC_SetOnDeviceRemovedHandler,
		FNC_OnLoggingCallBackProcedure,
		FNC_OnDataReceivedHandler,
		FNC_OnDeviceChangedHandler,
		FNC_OnDeviceArrivedHandler,
		FNC_OnDeviceRemovedHandler,
		FNC_OnEventDataCollection,
		FNC_WriteFileBuffer,
		FNC_ReadFileBuffer,
		FNC_SendSspMessage,
		FNC_ReceiveSspMessage,
		FNC_AddComDevice,
		FNC_GetRegistrationState,
		FNC_ReloadSopadcomDLL,
		FNC_SetTCPConnectionOptions
	}

	/// <summary>
	/// Sequential layout with Pack = 1 leaves no padding, so the struct marshals to exactly the 2
	/// bytes of its UInt16 field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	internal struct TPadResponseUserInput
	{
		internal UInt16 UserState;
	}
}
