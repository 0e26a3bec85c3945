/*
 * Defines the binary vocabulary for talking to a signature pad: enums of message ids, component
 * types and result codes, and packed structs that are marshalled byte for byte into or out of
 * 65-byte feature reports. Command structs start with a Reserved byte and a Command byte, and
 * reply structs start with Extra and Command. Command.Of turns any such struct into one report: it
 * serialises the struct, rejects anything longer than ReportSize and zero-pads the rest. With Pack
 * = 1 each field sits directly after the previous one, so field order and field types are the byte
 * layout and cannot be changed without changing the bytes.
 */
namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

/// <summary>
/// Values begin at 0x10, which equals CPMI_NEXT_ID, so they stay clear of the ids 0x00..0x0F in
/// TComponentProtocolMessageId; CCP_COMPONENT_MANAGE is implicitly 0x11.
/// </summary>
internal enum TComponentContainerProtocol
{
    CCP_GET_COMPONENT_OVERVIEW = 0x10,
    CCP_COMPONENT_MANAGE
}

/// <summary>
/// Generic message ids: CPMI_GET_TYPE is 0, 0x0F is the last reserved id, and CPMI_NEXT_ID marks
/// 0x10, where the component-specific enums in this file begin.
/// </summary>
internal enum TComponentProtocolMessageId
{
    CPMI_GET_TYPE,
    CPMI_RESERVED = 0x0F,
    CPMI_NEXT_ID = 0x10
}

/// <summary>
/// Implicit values: CPR_UNKNOWN_ERROR is 0, CPR_SUCCESS 1, CPR_MESSAGE_ID_UNKNOWN 2 and
/// CPR_INVALID_VALUE 3. Success is 1 here but RETVAL.SUCCESS is 0, so the two code sets cannot be
/// compared directly.
/// </summary>
internal enum TComponentProtocolResult
{
    CPR_UNKNOWN_ERROR,
    CPR_SUCCESS,
    CPR_MESSAGE_ID_UNKNOWN,
    CPR_INVALID_VALUE,
    CPR_RESERVED = 0x0F,
    CPR_NEXT = 0x10
}

/// <summary>
/// The enum is byte-sized, so each type fits in one byte. Members after CT_UNKNOWN count up from 1
/// (CT_USB is 15, CT_TILED_GFX_ELEMENT_HANDLER is 23), so inserting a member renumbers every later
/// one; CT_BOOTLOADER stays pinned at 0xFF.
/// </summary>
internal enum TComponentType : byte
{
    CT_UNKNOWN = 0x00,
    CT_COMMUNICATION,
    CT_COMPONENT_CONTAINER,
    CT_CONFIGURATION_HANDLER,
    CT_CPU,
    CT_DISPLAY,
    CT_DMA,
    CT_FILE_SYSTEM,
    CT_GUI,
    CT_KERNEL,
    CT_RESOURCE_CACHE,
    CT_SIGNPAD,
    CT_SPI,
    CT_TIMER,
    CT_TOUCH,
    CT_USB,
    CT_COMMAND_CONTAINER,
    CT_RTC,
    CT_RAM,
    CT_UART,
    CT_SECURITY,
    CT_BROWN_OUT_DETECTOR,
    CT_EEPROM,
    CT_TILED_GFX_ELEMENT_HANDLER,
    CT_BOOTLOADER = 0xFF
}

/// <summary>
/// Runs from 0x10 to 0x18 in declaration order; for example, SSCHCP_VARIABLE_GET is 0x13 and
/// SSCHCP_VARIABLE_SET is 0x14.
/// </summary>
internal enum TConfigurationHandlerComponentProtocol
{
    SSCHCP_STATE_GET = 0x10,
    SSCHCP_CONFIGURATION_SAVE,
    SSCHCP_CONFIGURATION_LOAD,
    SSCHCP_VARIABLE_GET,
    SSCHCP_VARIABLE_SET,
    SSCHCP_VARIABLE_SAVE,
    SSCHCP_VARIABLE_RESET,
    SSCHCP_VARIABLE_PERSIST,
    SSCHCP_VARIABLE_INVALIDATE
}

/// <summary>
/// Implicit values run from CHS_IDLE 0 to CHS_ERROR 4.
/// </summary>
internal enum TConfigurationHandlerState
{
    CHS_IDLE,
    CHS_WAITING,
    CHS_RUNNING,
    CHS_FINISHED,
    CHS_ERROR
}

/// <summary>
/// Codes run from 0 to 12 in declaration order, with FU_SUCCEED at 0 and FU_UNKNOWN set apart at
/// 0xFF.
/// </summary>
internal enum TFUErrorCode
{
    FU_SUCCEED,
    FU_HASH_NOT_EQUAL,
    FU_FLASH_FAILURE,
    FU_COMPARE_FAILURE,
    FU_SECTOR_RANGE_ERROR,
    FU_FLASHUPDATE_NOT_ALLOWED,
    FU_SECTORNUM_ERROR,
    FU_RAM_NOT_CLEARED,
    FU_ADDRESS_ERROR,
    FU_OUT_OF_SECTOR,
    FU_KEY_ALREADY_SET,
    FU_KEY_NOT_SET,
    FU_CANT_OVERRIDE_VALID_FIRMWARE,
    FU_UNKNOWN = 0xFF
}

/// <summary>
/// Sectors are numbered 0 to 4 in declaration order; FS_UNKNOWN is 0xFF.
/// </summary>
internal enum TFlashSector
{
    FS_KEY,
    FS_WORM,
    FS_CRYPT,
    FS_RESOURCES,
    FS_USER,
    FS_UNKNOWN = 0xFF
}

/// <summary>
/// The doc sign, doc view and signature mode protocols use ids 0x10 to 0x12, with
/// BUTTON_LAST_EVENT_GET at 0x12. TModeSignatureConfirmProtocol puts it at 0x10, so the id to send
/// depends on which mode is current.
/// </summary>
internal enum TModeDocSignProtocol
{
    SSSPMDSP_BUTTONS_REFRESH = 0x10,
    SSSPMDSP_SCROLL_VIEW_SIZE_GET,
    SSSPMDSP_BUTTON_LAST_EVENT_GET
}

internal enum TModeDocViewProtocol
{
    SSSPMDVP_BUTTONS_REFRESH = 0x10,
    SSSPMDVP_SCROLL_VIEW_SIZE_GET,
    SSSPMDVP_BUTTON_LAST_EVENT_GET
}

/// <summary>
/// SSSPMP_GET_TYPE is 0 and SSSPMP_NEXT_ID is 0x10, the same split as TComponentProtocolMessageId;
/// the mode-specific enums start at that 0x10.
/// </summary>
internal enum TModeProtocol
{
    SSSPMP_GET_TYPE,
    SSSPMP_NEXT_ID = 0x10
}

internal enum TModeSignatureConfirmProtocol
{
    SSSPMSCP_BUTTON_LAST_EVENT_GET = 0x10
}

internal enum TModeSignatureProtocol
{
    SSSPMSP_BUTTONS_REFRESH = 0x10,
    SSSPMSP_SIGN_INFO_SIZE_GET,
    SSSPMSP_BUTTON_LAST_EVENT_GET
}

/// <summary>
/// Ids run from 0x10 to 0x17 in order: SPP_MODE_ENUMERATE is 0x12, SPP_MODE_SEND 0x13 and
/// SPP_RESET_SOFT 0x17.
/// </summary>
internal enum TSignPadProtocol
{
    SPP_GET_PAD_DESCRIPTION = 0x10,
    SPP_SET_DO_SSP_BIODATA_SENDING,
    SPP_MODE_ENUMERATE,
    SPP_MODE_SEND,
    SPP_MODE_CURRENT_GET,
    SPP_MODE_CURRENT_SET,
    SPP_RESET,
    SPP_RESET_SOFT
}

/// <summary>
/// Marshals to 20 bytes: XStart at offset 2, YStart 4, Width 6, Height 8, the 4-byte Color at 10,
/// ExtendedMode 14, xOffSet 15, yOffSet 17 and Options 19.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandSignRectangle
{
    internal Byte Reserved;
    internal Byte Command;
    internal UInt16 XStart;
    internal UInt16 YStart;
    internal UInt16 Width;
    internal UInt16 Height;
    internal UInt32 Color;
    internal Byte ExtendedMode;
    internal UInt16 xOffSet;
    internal UInt16 yOffSet;
    internal Byte Options;
}

/// <summary>
/// Marshals to 16 bytes: four one-byte header fields, then exactly 12 bytes of Data from offset 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandUpdateExtendedPaletteColors
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte SubCommand;
    internal Byte buffer;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
    internal Byte[] Data;
}

/// <summary>
/// Marshals to 6 bytes. Unlike TPadCommandSetExtendedPaletteSwitch, FirstLine comes before buffer
/// here (offsets 3 and 5), so the two switch commands do not share a layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandDeleteExtendedPaletteSwitch
{
  internal Byte Reserved;
  internal Byte Command;
  internal Byte SubCommand;
  internal UInt16 FirstLine;
  internal Byte buffer;
}

/// <summary>
/// Marshals to 13 bytes: buffer at 3, FirstLine 4, paletteId 6, XstartPosPalette0 7,
/// XstartPosPalette1 9 and LastLine 11.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandSetExtendedPaletteSwitch
{
  internal Byte Reserved;
  internal Byte Command;
  internal Byte SubCommand;
  internal Byte buffer;
  internal UInt16 FirstLine;
  internal Byte paletteId;
  internal UInt16 XstartPosPalette0;
  internal UInt16 XstartPosPalette1;
  internal UInt16 LastLine;
}

/// <summary>
/// Marshals to 28 bytes; ResourceName occupies offsets 8..27, so a name longer than 20 bytes cannot
/// be carried.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandSimpleDialogSetExistingImage
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte SubCommand;
    internal UInt16 Xpos;
    internal UInt16 Ypos;
    internal Byte renderFramebuffer;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] ResourceName;
}

/// <summary>
/// At 4 bytes this is the shortest simple-dialog command: one Parameter byte after SubCommand.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandSimpleDialogUpdateDisplay
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte SubCommand;
    internal Byte Parameter;
}
/// <summary>
/// Marshals to exactly 65 bytes, the full ReportSize, with 54 text bytes from offset 11; adding any
/// field would make Command.Of return None.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandSimpleDialogCreatetext
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte SubCommand;
    internal UInt16 Xpos;
    internal UInt16 Ypos;
    internal UInt16 colour;
    internal UInt16 BGMcolour;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 54)]
    internal Byte[] ResourceName;
}

/// <summary>
/// Marshals to 6 bytes: a 2-byte colour at offset 3 and Selectbuffer at 5.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandSimpleDialogfillscreen
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte SubCommand;
    internal UInt16 colour;
    internal Byte Selectbuffer;
}


/// <summary>
/// Each event is 5 bytes: x and y as UInt16, then z as one byte. TPadResponseSimplePenevent has the
/// same shape.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct SimpleDialogTouchEvent
{
     internal UInt16 x;
     internal UInt16 y;
     internal Byte z;
}

/// <summary>
/// Marshals to 51 bytes: the count byte, then ten fixed 5-byte event slots.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseSimpleDialogGetPenState
{
     internal Byte numberOfTouchEvents;
     [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
     internal SimpleDialogTouchEvent[] touchEvents;
}

/// <summary>
/// Marshals to 37 bytes: Offset at 2, MemSize 6, ResourceName 10..29, UseRam 30, then cmdParam1,
/// cmdParam2 and cmdParam3 at 31, 33 and 35.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandReloadFromBuffer
{
    internal Byte Reserved;
    internal Byte Command;
    internal UInt32 Offset;
    internal UInt32 MemSize;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] ResourceName;
    internal Byte UseRam;
    internal UInt16 cmdParam1;
    internal UInt16 cmdParam2;
    internal UInt16 cmdParam3;
}
/// <summary>
/// Marshals to 23 bytes; AccessMode is the byte right after the 20-byte name, at offset 22.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandFileOpen
{
    internal Byte Reserved;
    internal Byte Command;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] ResourceName;
    internal Byte AccessMode;
}
/// <summary>
/// Marshals to 65 bytes, a whole report: Size at offset 3, Id at 7, Name at 11..30, then the
/// trailing 34 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseFileDirectory
{
    internal Byte Extra;
    internal Byte Command;
    internal Byte Result;
    internal UInt32 Size;
    internal UInt32 Id;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] Name; // 20 chars
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 34)]
    internal Byte[] Unused; // 34 bytes
}

/// <summary>
/// Marshals to 42 bytes: two 20-byte names, the old one at offset 2 and the new one at 22.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandFileRename
{
    internal Byte Reserved;
    internal Byte Command;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] ResourceName;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] NewResourceName;
}

/// <summary>
/// Marshals to 22 bytes: only the 20-byte name after the two header bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandFileDelete
{
    internal Byte Reserved;
    internal Byte Command;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] ResourceName;
}

/// <summary>
/// At 3 bytes this is the smallest command; Command.Of pads it with 62 zero bytes to fill the
/// 65-byte report.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadDefaultCommand
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte Parameter;
}

/// <summary>
/// Marshals to 35 bytes: six UInt16 tile and page fields at offsets 3 to 14, then ButtonString at
/// 15..34.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandChangeModeCSMode
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte Mode;
    internal UInt16 TileWidth;
    internal UInt16 TileHeight;
    internal UInt16 StartTileNo;
    internal UInt16 TotalNoOfpages;
    internal UInt16 TileOffset;
    internal UInt16 TotalNoOfTiles;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] ButtonString;
}


/// <summary>
/// Marshals to 4 bytes; Mode and ModeParameter are single bytes, so PadMode values fit Mode
/// directly.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandChangeMode
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte Mode;
    internal Byte ModeParameter;
}

/// <summary>
/// Marshals to 39 bytes: keylen at offset 5 and key at 7..38, which limits a key to 32 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandUnlockPad
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte Reserved1;
    internal Byte Reserved2;
    internal Byte Reserved3;
    internal UInt16 keylen;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
    internal Byte[] key;
}

/// <summary>
/// Marshals to 22 bytes: a 2-byte Reserved, four UInt32 parts at offsets 2, 6, 10 and 14, and 4
/// Manufacturer bytes at 18, which fits within the 62-byte PayLoad.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseVersionNumber
{
    internal UInt16 Reserved;
    internal UInt32 Major;
    internal UInt32 Minor;
    internal UInt32 Patch;
    internal UInt32 Revision;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
    internal Byte[] Manufacturer;
}

/// <summary>
/// Marshals to 3 bytes: MessageId and ResultState from the nested header, then ModeCount.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TSignPadProtocolModeEnumerateResult
{
    internal TComponentProtocolResultHeader Header;
    internal Byte ModeCount;
}

/// <summary>
/// Marshals to 3 bytes; the matching result header below adds a ResultState byte, which pushes Mode
/// and ModeMessageId one byte later.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TSignPadProtocolModeSendHeader
  {
    internal TComponentProtocolHeader Header;
    internal Byte Mode;
    internal Byte ModeMessageId;
  }

/// <summary>
/// Marshals to 4 bytes, in this order: MessageId, ResultState, Mode, ModeMessageId.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TSignPadProtocolModeSendResultHeader
{
    internal TComponentProtocolResultHeader Header;
    internal Byte Mode;
    internal Byte ModeMessageId;
}

/// <summary>
/// Has the same 3-byte layout as TSignPadProtocolModeEnumerateResult, but counts components instead
/// of modes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TComponentProtocolModeEnumerateResult
{
    internal TComponentProtocolResultHeader Header;
    internal Byte ComponentCount;
}

/// <summary>
/// Marshals to 8 bytes: the 4-byte mode result header, then ButtonEvent as a UInt32 at offset 4.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TModeSignatureProtocolButtonLastEventGetResult
{
    internal TSignPadProtocolModeSendResultHeader Header;
    internal UInt32 ButtonEvent;
}

/// <summary>
/// Marshals to 7 bytes; FreeSpace is a signed Int32 at offset 3.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseFreeSpace
{
    internal Byte Extra;
    internal Byte Command;
    internal Byte CmdParam;
    internal Int32 FreeSpace;
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TComponentProtocolHeader
{
    internal Byte MessageId;
}

/// <summary>
/// Two bytes: the echoed message id, then a result state.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TComponentProtocolResultHeader
{
    internal Byte MessageId;
    internal Byte ResultState;
}

/// <summary>
/// Marshals to 63 bytes. It uses the one-byte TComponentProtocolHeader plus its own Result byte
/// rather than TComponentProtocolResultHeader, then Action and a 60-byte value.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TConfigurationHandlerComponentVariableGetReply
{
    internal TComponentProtocolHeader Header;
    internal Byte Result;
    internal Byte Action;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
    internal Byte[] VariableValue;
}

/// <summary>
/// Marshals to 62 bytes: the header, Action, then a 60-byte name.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TConfigurationHandlerComponentVariableGet
{
    internal TComponentProtocolHeader Header;
    internal Byte Action;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
    internal Byte[] VariableName;
}

/// <summary>
/// Marshals to 62 bytes, with the 60-byte VarName at offset 2.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResetConfigurationVariable
{
    internal Byte Reserved;
    internal Byte Command;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
    internal Byte[] VarName;
}

/// <summary>
/// Marshals to 61 bytes. Names hold 40 bytes and values 20, less than the 60 bytes the get request
/// and reply allow, so a longer name or value cannot be set with this struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TConfigurationHandlerComponentVariableSet
{
    internal TComponentProtocolHeader Header;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 40)]
    internal Byte[] VariableName;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
    internal Byte[] VariableValue;
}

/// <summary>
/// Marshals to 6 bytes; State is a UInt32 at offset 2.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TConfigurationHandlerComponentStateGetReply
{
    internal TComponentProtocolHeader Header;
    internal Byte Result;
    internal UInt32 State;
}

/// <summary>
/// Marshals to 6 bytes: BytesProcessed is a UInt32 at offset 2.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandCopyToTransfer
{
    internal Byte Reserved;
    internal Byte Command;
    internal UInt32 BytesProcessed;
}

/// <summary>
/// Marshals to 7 bytes; BufferID at offset 2 pushes BytesProcessed to offset 3.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandCopyToRAMTransfer
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte BufferID;
    internal UInt32 BytesProcessed;
}

/// <summary>
/// Only the 2-byte header; Command.Of pads it to 65 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadCommandFileDirectory
{
    internal Byte Reserved;
    internal Byte Command;
}

/// <summary>
/// Marshals to exactly 65 bytes: CryptoId at 2, DataLength at 5, then 58 data bytes from offset 7,
/// so one command carries at most 58 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadSetBufferedOption
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte CryptoId;
    internal Byte Reserved2;
    internal Byte Reserved3;
    internal UInt16 DataLength;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 58)]
    internal Byte[] DataByteArray;
}

/// <summary>
/// Marshals to exactly 65 bytes: Address and CurrentLength are UInt16 at offsets 3 and 5, with data
/// from 7. A 16-bit Address spans offsets 0 to 65535 only.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadTransferBlock
{
    internal Byte Reserved;
    internal Byte Command;
    internal Byte CmdParam;
    internal UInt16 Address;
    internal UInt16 CurrentLength;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 58)]
    internal Byte[] DataByteArray;
}

/// <summary>
/// Marshals to 58 bytes: a UInt32 Address at 2, NumBytes 6, WriteMode 7, then 50 data bytes, the
/// most one write can carry.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadWriteBitmapDataToFrameBuf
{
    internal Byte Reserved;
    internal Byte Command;
    internal UInt32 Address;
    internal Byte NumBytes;
    internal Byte WriteMode;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 50)]
    internal Byte[] Data;
}

/// <summary>
/// One 65-byte command reply: byte 0 = 0, the command echoed, the RETVAL result, then the payload.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseData
{
    internal Byte Extra;
    internal Byte Command;
    internal Byte CmdParam;
    /// <summary>
    /// PayLoad[i] is report byte i + 3, so payload[0..3] in the command docs means report bytes
    /// 3..6.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 62)]
    internal Byte[] PayLoad;
}

/// <summary>
/// Reply to GetModeState with parameter 0, over the whole report (27 bytes). SubStatus 14 means the
/// pad's state is uncertain; ButtonEvent is the last button (1 Ok, 2 Repeat, 3 Cancel, 200..209).
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseModeState
{
    internal Byte Extra;
    internal Byte Command;
    internal Byte Result;
    internal Byte SubStatus;
    internal Byte Mode;
    internal Byte PadLocked;
    internal Byte AdminKeySet;
    internal Byte PreDocHashSet;
    internal Byte FinalDocHashSet;
    internal Byte AesContextSet;
    internal Byte Rotated;
    internal Byte RsaSignStatus;
    /// <summary>
    /// A signed Int32 at offset 12; the fields after it shift by four, putting ErrorFlags at
    /// offsets 22..23.
    /// </summary>
    internal Int32 ButtonEvent;
    internal Byte BatteryState;
    internal Byte RotationButtonVisible;
    internal Byte Brightness;
    internal Byte OpenState;
    internal Byte UserScriptExecutionState;
    internal Byte ConfigurationState;
    internal UInt16 ErrorFlags;
    internal Byte SwitchState;
    internal Byte CustomerLogoNumber;
    internal Byte ModeErrorStatus;
}

/// <summary>
/// Payload of the GetBitmapParameters reply, 12 bytes: bitmap, LCD and touch sizes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct TPadResponseBitmapParam
{
    /// <summary>
    /// Read from PayLoad, so Width is report bytes 3..4 and TouchMaxY is bytes 13..14.
    /// </summary>
    internal UInt16 Width;
    internal UInt16 Height;
    internal UInt16 WidthLCD;
    internal UInt16 HeightLCD;
    internal UInt16 TouchMaxX;
    internal UInt16 TouchMaxY;
}

/// <summary>
/// Holds the report size and the conversion from struct to report, and keeps no state.
/// </summary>
internal static class Command
{
    /// <summary>
    /// Of rejects any struct that marshals to more than this and pads shorter ones up to it; for
    /// example, a 3-byte TPadDefaultCommand becomes 65 bytes, while a 66-byte struct gives None.
    /// </summary>
    internal const int ReportSize = 65;

    /// <summary>
    /// The command struct as one feature report, zero-padded to 65 bytes; None if it does not marshal
    /// or does not fit.
    /// </summary>
    internal static LanguageExt.Option<byte[]> Of<T>(T command) where T : struct =>
        Sig.CustomExtensions.StructEx.ToByteArray2(command)
            .Filter(b => b.Length <= ReportSize)
            .Map(b => Sig.CustomExtensions.ArrayOfByteExtensions.ZeroPadding(b, ReportSize));
}

/// <summary>
/// When an instance is passed to native code as a StdCall function pointer, it must stay referenced
/// for as long as native code may call it, or the garbage collector can reclaim it.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate void TLoggingCallBackProcedure(String logText);
