namespace Sig.DeviceCom;

using System.Runtime.InteropServices;

/// <summary>
/// Result codes as single bytes. 0 means success; UNKNOWN_ERROR is 0xFF.
/// </summary>
internal static class RETVAL
{
    internal const Byte SUCCESS = 0;
    internal const Byte WRITE_OUTSIDE_RAM = 1;
    internal const Byte READ_OUTSIDE_RAM = 2;
    internal const Byte WRONG_SEKTOR = 3;
    internal const Byte FLASH_FAILURE = 4;
    internal const Byte FUNCTION_NOT_IMPLEMENTED = 5;
    internal const Byte WRONG_HASH = 6;
    internal const Byte IN_RROGRESS = 7;
    internal const Byte INVALID_SECTOR = 8;
    internal const Byte SECTOR_READ_PROTECTED = 9;
    internal const Byte SECTOR_WRITE_PROTECTED = 10;
    internal const Byte SECTOR_ERASE_PROTECTED = 11;
    internal const Byte WRITE_OUTSIDE_SECTOR = 12;
    internal const Byte READ_OUTSIDE_SECTOR = 13;
    internal const Byte ADMINKEY_SET = 14;
    internal const Byte ADMINKEY_NOT_SET = 15;
    internal const Byte ADMINKEY_ALREADY_SET = 16;
    internal const Byte WRONG_ADMINKEY = 17;
    internal const Byte PAD_IS_LOCKED = 18;
    internal const Byte PRE_DOCHASH_NOT_SET = 19;
    internal const Byte FINAL_DOCHASH_NOT_SET = 20;
    internal const Byte AESCONTEXT_NOT_SET = 21;
    internal const Byte THERE_IS_NO_SIGNBMP = 22;
    internal const Byte NOT_IN_SIGNATURE_MODE = 23;
    internal const Byte RSA_ENCRYPTION_FAILED = 24;
    internal const Byte RSA_CHECK_PUBKEY_FAILED = 25;
    internal const Byte PADMODE_IS_ALREADY_SET = 26;
    internal const Byte SWITCHMODE_NOT_ALLOWED = 27;
    internal const Byte INVALID_ADDRESS = 28;
    internal const Byte FILE_ALREADY_OPEN = 29;
    internal const Byte FOPEN_FAILED = 30;
    internal const Byte FILE_NOT_OPEN = 31;
    internal const Byte FCLOSE_FAILED = 32;
    internal const Byte DELETE_FAILED = 33;
    internal const Byte FILE_READ_FAILED = 34;
    internal const Byte NO_DIRECTORY_ENTRY = 35;
    internal const Byte DIFFRENT_LENGTH_WRITTEN = 36;
    internal const Byte OUT_OF_MEMORY = 37;
    internal const Byte FORMAT_FAILED = 38;
    internal const Byte NOT_IN_CONFIGURATION_MODE = 39;
    internal const Byte ACTION_NOT_ALLOWED = 40;
    internal const Byte INVALID_VALUE = 41;
    internal const Byte COMMAND_NOT_IMPLEMENTED = 42;
    internal const Byte GENERAL_FAILURE = 43;
    internal const Byte HID_STREAM_FAILURE = 45;
    internal const Byte UNKNOWN_ERROR = 0xFF;
    /// <summary>
    /// Lies outside the pad's numbered range, above HID_STREAM_FAILURE.
    /// </summary>
    internal const Byte DeviceNotConnected = 102;
}

/// <summary>
/// 5 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
internal struct CopyDataToTransferRam
{
  internal Byte Reserved;
  internal Byte Command;
  internal Byte DataId;
  internal Byte CryptoId;
  internal Byte DataIdParameter2;
}

/// <summary>
/// Command byte (byte 1) of every pad command; each goes out as one 65-byte feature report
/// (byte 0 = report id 0, byte 1 = command, then the struct named below, zero-padded). The reply,
/// read back with GetFeature, is 65 bytes: byte 0 = 0, byte 1 = the command echoed, byte 2 = a
/// RETVAL result (IN_RROGRESS while the pad is still busy), bytes 3.. = TPadResponseData.PayLoad.
/// Replies that overlay the whole report: TPadResponseModeState, CSModeState, FeatureResponse,
/// TPadResponseFreeSpace, TPadResponseFileDirectory, GetUserInputResponse, TPadTransferBlock.
/// </summary>
internal enum TPadCommand : byte
{
    /// <summary>TPadCommandChangeMode {Mode = PadMode, ModeParameter}; Mode 2 calibrates the sensor,
    /// Mode 7 with parameter 1 is configuration with background. Continuous scroll:
    /// TPadCommandChangeModeCSMode with Mode 0x0F.</summary>
    ChangeMode = 0x01,
    /// <summary>TPadDefaultCommand {Parameter = 1 draw the pen on the display, 0 do not}.</summary>
    PenDrawing = 0x02,
    /// <summary>TPadDefaultCommand; payload = TPadResponseVersionNumber.</summary>
    GetVersionNumber = 0x03,
    /// <summary>TPadCommandChangeMode {Mode = 0}; the pad restarts and sends no reply.</summary>
    SoftRestart = 0x04,
    /// <summary>TPadDefaultCommand {Parameter = DisplayOrientation}.</summary>
    SetOrientation = 0x0A,
    /// <summary>TPadDefaultCommand; payload = TPadResponseBitmapParam.</summary>
    GetBitmapParameters = 0x0B,
    /// <summary>TPadDefaultCommand; payload[4..10] = BCD second, minute, hour, weekday, day, month,
    /// year - 2000.</summary>
    GetClock = 0x0C,
    /// <summary>TPadSetBufferedOption {CryptoId, DataLength = 32, hash}; the pad then holds the
    /// encrypted AES key as transfer-RAM data 0.</summary>
    SetPreliminaryDocHash = 0x14,
    /// <summary>TPadSetBufferedOption {CryptoId, DataLength = 32, hash}; NOT_IN_SIGNATURE_MODE outside
    /// signing; the signature is ready as data 1 once the mode state shows RsaSignStatus 0.</summary>
    SetFinalDocHash = 0x15,
    /// <summary>TPadDefaultCommand {Parameter = 0}: reply TPadResponseModeState; Parameter 14
    /// (simple dialog): payload = TPadResponseSimpleDialogModeState; Parameter 0x0F (continuous
    /// scroll): reply CSModeState.</summary>
    GetModeState = 0x27,
    /// <summary>TPadCommandUnlockPad {keylen, key = admin key in ASCII}.</summary>
    UnlockPad = 0x28,
    /// <summary>TPadDefaultCommand; reply GetUserInputResponse {UserInput = 1 Ok, 2 Repeat, 3 Cancel}.</summary>
    GetUserInput = 0x29,
    /// <summary>TPadCommandCopyToRAMTransfer {BytesProcessed = size}: allocates the transfer RAM
    /// (0 frees it); OUT_OF_MEMORY when it does not fit.</summary>
    AllocateTransferRam = 0x30,
    /// <summary>TPadDefaultCommand; reply TPadResponseFreeSpace (free transfer RAM).</summary>
    GetFreeRam = 0x31,
    /// <summary>CopyDataToTransferRam {DataId, CryptoId}; payload[0..3] = UInt32 length of the data
    /// now in transfer RAM. DataId: 0 encrypted AES key, 1 signed document hash, 2 notary public
    /// key, 3 pad certificate, 4 notary info, 5 crypto id infos.</summary>
    CopyDataToTransferRam = 0x32,
    /// <summary>TPadCommandCopyToTransfer {BytesProcessed = offset}; reply TPadTransferBlock {Address =
    /// offset, CurrentLength up to 58, data}. Without transfer-RAM addressing (firmware below 6) the
    /// offset is 0 and the pad hands out the blocks in turn.</summary>
    ReadTransferRam = 0x33,
    /// <summary>Not a feature report: the 65-byte blocks of WriteFileBuffer, [0, 0x37, UInt24 address,
    /// length, 59 data bytes] (DirectWriteToBufferBlocks).</summary>
    DirectWriteToBuffer = 0x37,
    /// <summary>TPadWriteBitmapDataToFrameBuf {Address, NumBytes up to 50, WriteMode 1, Data}.</summary>
    FrameBufferWrite = 0x38,
    /// <summary>TPadCommandFileOpen {ResourceName, AccessMode 'r' or 'w'}; one file open at a time.</summary>
    FsOpenFile = 0x40,
    /// <summary>TPadDefaultCommand; closes the open file.</summary>
    FsCloseFile = 0x41,
    /// <summary>TPadDefaultCommand; copies the file open for reading into transfer RAM, payload[0..3] =
    /// UInt32 length; then ReadTransferRam.</summary>
    FsReadFile = 0x42,
    /// <summary>TPadCommandCopyToTransfer {BytesProcessed = length}: after AllocateTransferRam and
    /// WriteFileBuffer, writes that many transfer-RAM bytes to the file open for writing.</summary>
    FsWriteFile = 0x43,
    /// <summary>TPadCommandFileRename {ResourceName, NewResourceName}.</summary>
    FsRenameFile = 0x44,
    /// <summary>TPadCommandFileDelete {ResourceName}.</summary>
    FsDeleteFile = 0x45,
    /// <summary>TPadCommandFileDirectory; each call gives the next entry as TPadResponseFileDirectory,
    /// NO_DIRECTORY_ENTRY after the last one (and the next call starts over).</summary>
    FsDirectory = 0x46,
    /// <summary>TPadDefaultCommand; reply TPadResponseFreeSpace (free file space, configuration
    /// mode only).</summary>
    FsFreeSpace = 0x47,
    /// <summary>TPadCommandReloadFromBuffer {Offset, MemSize, ResourceName, UseRam = 1, tile, page, max
    /// tile}: stores transfer RAM as the named resource and shows it.</summary>
    ReloadFromBuffer = 0x64,
    /// <summary>TPadCommandSignRectangle.</summary>
    SignRectangle = 0x65,
    /// <summary>TPadCommandFileDelete {ResourceName = page number text} in document view.</summary>
    SetPageString = 0x66,
    /// <summary>Extended palette, SubCommand 'u' TPadCommandUpdateExtendedPaletteColors, 's'
    /// TPadCommandSetExtendedPaletteSwitch, 'd' TPadCommandDeleteExtendedPaletteSwitch.</summary>
    ExtendedPalette = 0x70,
    /// <summary>TPadCommandChangeMode {Mode = brightness}.</summary>
    SetBacklight = 0x78,
    /// <summary>TPadCommandChangeMode {Mode = D4 button code 200..209, ModeParameter = 1 shown, 0 hidden}.</summary>
    SetD4Button = 0x79,
    /// <summary>TPadCommandChangeMode {Mode = brightness}, kept over power-off.</summary>
    SetBacklightEeprom = 0x7A,
    /// <summary>TPadResetConfigurationVariable {VarName}.</summary>
    ResetSettingsVariable = 0x7B,
    /// <summary>FeatureQuery; reply FeatureResponse (Version 0 = not supported).</summary>
    FeatureQuery = 0x7D,
    /// <summary>SSP messages over HID: [0, 0x7E, n, n bytes] carries the next piece of the
    /// TTokenGenerator stream of one message; the reply [0, 0x7E, result, n, n bytes] carries the
    /// next piece of the pad's answer stream (n = 0: nothing more yet).</summary>
    SspStream = 0x7E,
    /// <summary>Simple dialog, SubCommand 'm' enter (TPadCommandChangeMode.Mode), 'i'
    /// TPadCommandSimpleDialogSetExistingImage, 'c' TPadCommandSimpleDialogfillscreen, 'u'
    /// TPadCommandSimpleDialogUpdateDisplay, 'F' TPadCommandSimpleDialogSetExistingSOF, 't'
    /// TPadCommandSimpleDialogCreatetext.</summary>
    SimpleDialog = 0xDC,
    /// <summary>CSSetTile {SubCommand 0, TileNo, offset, TotalNoOfTiles}.</summary>
    ContinuousScroll = 0xDE,
}
