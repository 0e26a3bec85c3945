/*
 * Result codes that the driver API returns. Codes 0x00 to 0xFF match the status byte the pad sends
 * back, because pad responses are cast straight to Error, as in the sensor calibration command.
 * Codes from 0x100 up are a separate range with their own names, so the two never collide. Any
 * number without a name still casts to an Error value, so a switch on it needs a default branch.
 */
namespace Sig.DeviceAPI;

public enum Error
{
    /// <summary>
    /// Zero is the only success value, and default(Error) is also SUCCESS.
    /// </summary>
    SUCCESS = 0X00, /* success, no error */
    WRITE_OUTSIDE_RAM = 0X01, /* write action outside ram bank A or B */
    READ_OUTSIDE_RAM = 0X02, /* read action outside ram bank A or B */
    WRONG_SEKTOR = 0X03,
    FLASH_FAILURE = 0X04,
    FUNCTION_NOT_IMPLEMENTED = 0X05,
    WRONG_HASH = 0X06,
    IN_PROGRESS = 0X07,
    INVALID_SECTOR = 0X08,
    SECTOR_READ_PROTECTED = 0X09,
    SECTOR_WRITE_PROTECTED = 0X0A,
    SECTOR_ERASE_PROTECTED = 0X0B,
    WRITE_OUTSIDE_SECTOR = 0X0C,
    READ_OUTSIDE_SECTOR = 0X0D,
    ADMINKEY_SET = 0X0E,
    ADMINKEY_NOT_SET = 0X0F,
    ADMINKEY_ALREADY_SET = 0X10,
    WRONG_ADMINKEY = 0X11,
    PAD_IS_LOCKED = 0X12,
    PRE_DOCHASH_NOT_SET = 0X13,
    FINAL_DOCHASH_NOT_SET = 0X14,
    AESCONTEXT_NOT_SET = 0X15,
    THERE_IS_NO_SIGNBMP = 0X16,
    NOT_IN_SIGNATURE_MODE = 0X17,
    RSA_ENCRYPTION_FAILED = 0X18,
    RSA_CHECK_PUBKEY_FAILED = 0X19,
    PADMODE_IS_ALREADY_SET = 0X1A,
    SWITCHMODE_NOT_ALLOWED = 0X1B,
    INVALID_ADDRESS = 0X1C,
    FILE_ALREADY_OPEN = 0X1D,
    FOPEN_FAILED = 0X1E,
    FILE_NOT_OPEN = 0X1F,
    FCLOSE_FAILED = 0X20,
    DELETE_FAILED = 0X21,
    FILE_READ_FAILED = 0X22,
    NO_DIRECTORY_ENTRY = 0X23,
    DIFFERENT_LENGTH_WRITTEN = 0X24,
    OUT_OF_MEMORY = 0X25,
    FORMAT_FAILED = 0X26,
    NOT_IN_CONFIGURATION_MODE = 0X27,
    ACTION_NOT_ALLOWED = 0X28,
    INVALID_VALUE = 0X29,
    COMMAND_NOT_IMPLEMENTED = 0X2A,
    GENERAL_FAILURE = 0X2B,
    /// <summary>
    /// 0x2C has no name, so a pad reply of 0x2C becomes an unnamed Error value.
    /// </summary>
    HID_STREAM_FAILURE = 0x2d,
    RETVAL_BUSY = 0X2E,
    /// <summary>
    /// 0xFF is the top of the one-byte range a pad status can hold.
    /// </summary>
    UNKNOWN_ERROR = 0xFF,

    /// <summary>
    /// The second range starts here at 0x100, above anything one byte can hold, so a cast pad byte
    /// can never land in it.
    /// </summary>
    ExceptionCaught = 0x100,
    ArgumentOutOfRange = 0x101,
    DeviceNotConnected = 0x102,
    CertificateNotFound = 0x103,
    RsaDecryptionFailed = 0x104,
    AesDecryptionFailed = 0x105,
    NotInSimpleDialogMode = 0x106,
    FileNotFound = 0x107,
    FileUploadFailed = 0x108,
    IncorrectModeValue = 0x109,
    /// <summary>
    /// The leading zero doesn't change the number: 0x010a equals 0x10A, which follows 0x109 without
    /// a gap.
    /// </summary>
    NotInValidMode = 0x010a,
    InvalidFileFormat = 0x010B,
    BackGroundImageNotSet = 0x10C,
    WriteBufFail = 0x10D,
    InvalidSignRecttParameters = 0x10E,
    FileCloseFailed = 0x10F,
    UserHasCancelledOperation = 0x110,
    InvalidLicense = 0x111,
    ContinueWithoutLicense = 0x112,
    ReadingSignatureImageFailed = 0x113,
    TransferFailed = 0x114,
    FileNotFoundOnDevice = 0x115,
    ConnectionLost = 0x116,
    NotNetFrameWork = 0x117,
    TabletPcSignFormAlreadyDefined = 0x118,
    SceneNotInitialized = 0x119,
    ComponentNotInitialized = 0x11A,
    SceneAlreadyExists = 0x11B,
    ComponentNameAlreadyExists = 0x11C,
    ComponentDoesNotExists = 0x11D,
    SimpleDialogFrameWorkNotInitialized = 0x11E,
    SignatureRectangleNotSet = 0x11F,
    UnknownPad = 0x120,
    InvalidDriverCert = 0x121,
    CertificateFilePrivateKeyMissing = 0x122
}
