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
