/*
 * Declares managed entry points for a native signature-device library, one static extern method
 * per exported function. The class holds no state and no managed logic: each call goes straight to
 * the native export of the same name, and the interop marshaller converts the arguments and
 * results. Strings marked LPUTF8Str are copied into temporary null-terminated UTF-8 buffers that
 * last for one call. Every IntPtr argument or result passes through unconverted, so the native
 * library defines the layout and ownership of those buffers, handles and returned pointers.
 * Several groups form handle families, in which one getter returns a pointer that the matching
 * per-item getters and setters take back.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace Sig.DeviceAPI.Wrapper
{
    /// <summary>
    /// The runtime loads the native library and binds each entry point on the first call to that
    /// method, not when the class is first used. A missing library therefore raises
    /// DllNotFoundException, and a missing export raises EntryPointNotFoundException, only at that
    /// first call.
    /// </summary>
    public static class Imports
    {
        /// <summary>
        /// Native library name as a compile-time constant. Editing it does not retarget the
        /// declarations below, because each DllImport attribute carries the name as its own
        /// literal.
        /// </summary>
        public const string path = "SigDeviceAPI.WrapperNE.dll";
        /// <summary>
        /// Without an EntryPoint setting, DllImport binds to the method name exactly as written, so
        /// these lower-case exports must match the native symbols character for character.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern void preload_runtime();
        /// <summary>
        /// The pointer is handed over as a raw value; the native side alone decides what it refers
        /// to and how long it must stay valid.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern void reuse_runtime(IntPtr ptr);
        /// <summary>
        /// Plain 32-bit integers cross by value with no conversion, so any overflow behaviour is
        /// whatever the native code does.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int Subtract(int a, int b);
        /// <summary>
        /// The result is declared as IntPtr rather than string. A string return would make the
        /// marshaller decode the text itself and free the native buffer with CoTaskMemFree; an
        /// IntPtr leaves decoding and any release to the caller.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetHello();
        /// <summary>
        /// The input is copied to a UTF-8 buffer that is released when the call returns, and a null
        /// string arrives as a null pointer. If the returned pointer referred into that temporary
        /// buffer, it would be invalid once the call returned.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr Echo([MarshalAs(UnmanagedType.LPUTF8Str)] string text);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int StopSignatureCapture();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr EnumerateDevices();
        /// <summary>
        /// The filter integer is passed through unchanged; its meaning is set by the native
        /// library.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr EnumerateDevicesFilter(int filter);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr DeviceSearch(int filter);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetLanguage(int language);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetLanguageFromString([MarshalAs(UnmanagedType.LPUTF8Str)] string language);
        /// <summary>
        /// The identifier is marshalled as UTF-8, so non-ASCII characters reach the native side as
        /// multi-byte sequences rather than in the process code page.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDevice([MarshalAs(UnmanagedType.LPUTF8Str)] string deviceIdentifier);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int StartSignatureMode(int mode);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetSignatureImageAsHBitmap(int width, int height);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetSignatureImageAsPng(int width, int height);
        /// <summary>
        /// Only a pointer crosses, with no length. The caller must provide a buffer at least as
        /// long as the native side reads. If that buffer is a managed array, it has to stay pinned
        /// (fixed or GCHandle) for the whole call so the collector cannot move it.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetPreliminaryDocumentHash32(IntPtr octets);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetEncryptedAesKey();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetSignatureCertificate(int swSign);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetSignatureNotaryInfo();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetSignaturePublicNotaryKey();
        /// <summary>
        /// C# long is always 64 bits, so the native export must return a 64-bit integer for the
        /// value to arrive intact.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern long GetSignatureRtcTime();
        /// <summary>
        /// Takes the same pointer-plus-flag input as its blocking counterpart below, but returns an
        /// int instead of a pointer.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetFinalDocumentHash32(IntPtr octets, int swSign);
        /// <summary>
        /// Same arguments as the call above, but the result is an unconverted pointer for the
        /// caller to interpret.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr SetFinalDocumentHash32Blocking(IntPtr octets, int swSign);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetSignedDocumentHash();
        /// <summary>
        /// The format integer selects the output on the native side; the returned pointer is not
        /// decoded here.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetBioData(int format);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDriverXmlCertificateFromPath([MarshalAs(UnmanagedType.LPUTF8Str)] string path);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDriverXmlCertificate();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetCustomerLogoMode();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignImageChangedMillisecondsThrottle(int interval);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetSignImageChangedMillisecondsThrottle();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int CalibrateSensor();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int CheckConnectedDevice([MarshalAs(UnmanagedType.LPUTF8Str)] string device);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int ClearLcd();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int CleanUp();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureRectangleStandard();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureRectangle(int left, int top, int width, int height);
        /// <summary>
        /// The window handle is forwarded as an opaque pointer-sized value, not checked or
        /// converted.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureRectangleWindow(int left, int top, int width, int height, IntPtr windowHandle);
        /// <summary>
        /// The eight integers are passed positionally, so callers must keep the declared order:
        /// rectangle first, then the scroll values.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureRectangleAndScrolling(int left, int top, int width, int height, int scrollColumn, int scrollRow, int scrollOption, int scrollCorrect);
        /// <summary>
        /// Both paths are converted to UTF-8 separately, and each temporary copy is freed after the
        /// call.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int ConvertImageToSoi([MarshalAs(UnmanagedType.LPUTF8Str)] string pathToImage, [MarshalAs(UnmanagedType.LPUTF8Str)] string pathToSoi);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int ConvertSoiToImage([MarshalAs(UnmanagedType.LPUTF8Str)] string pathToSoi, [MarshalAs(UnmanagedType.LPUTF8Str)] string pathToImage);
        /// <summary>
        /// Returns the start of a file-info family. The pointers it yields are what the name, size
        /// and delete calls below take back.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetFileInfos();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetFileInfoName(IntPtr fileInfo);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetFileInfoSize(IntPtr fileInfo);
        /// <summary>
        /// Identifies the file by a handle from the file-info family, whereas DeleteFileWithName
        /// below takes a plain name string.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int DeleteFile(IntPtr fileInfo);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int DeleteFileWithName([MarshalAs(UnmanagedType.LPUTF8Str)] string fileName);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int CopyFileToDevice([MarshalAs(UnmanagedType.LPUTF8Str)] string path, [MarshalAs(UnmanagedType.LPUTF8Str)] string deviceFileName);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int CopyFileFromDevice([MarshalAs(UnmanagedType.LPUTF8Str)] string deviceFileName, [MarshalAs(UnmanagedType.LPUTF8Str)] string path);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int RenameFileOnDevice([MarshalAs(UnmanagedType.LPUTF8Str)] string oldFileName, [MarshalAs(UnmanagedType.LPUTF8Str)] string newFileName);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SDialogSetMode();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SDialogSetImage(IntPtr image, int column, int row, int buffer);
        /// <summary>
        /// The path arrives as a raw pointer, not a marshalled string. The caller therefore
        /// allocates, encodes and frees that buffer, and the runtime performs no text conversion.
        /// The same applies to the other FromPath calls declared with IntPtr paths.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SDialogSetImageFromPath(IntPtr path, int column, int row, int buffer, int loadOption);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SDialogUpdateDisplay(int copyBufferOption);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SDialogClearDisplay(int buffer);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SDialogSetFontFromPath([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int loadOption);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SDialogSetText([MarshalAs(UnmanagedType.LPUTF8Str)] string text, int column, int row, int textColor, int backgroundColor);
        /// <summary>
        /// Mixes both styles: the key and hash are raw pointers the caller keeps valid, while the
        /// PEM path is copied to UTF-8 by the marshaller.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr DecryptAesKeyWithPemPath(IntPtr encryptedAesKey, IntPtr preliminaryDocumentHash, [MarshalAs(UnmanagedType.LPUTF8Str)] string pemPath);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr DecryptBioText32([MarshalAs(UnmanagedType.LPUTF8Str)] string pemPath, IntPtr aesKey);
        /// <summary>
        /// Returns a button-config collection. Its individual config pointers are what the kind,
        /// color, enabled and visible accessors below operate on.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetButtonConfigs();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetButtonConfigsInMode(int mode);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetButtonConfigKind(IntPtr buttonConfig);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetButtonConfigColor(IntPtr buttonConfig);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetButtonConfigColor(IntPtr buttonConfig, int color);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetButtonConfigEnabled(IntPtr buttonConfig);
        /// <summary>
        /// Flags are declared as int rather than bool, so they cross as plain 32-bit integers and
        /// none of the runtime's bool marshalling rules apply.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetButtonConfigEnabled(IntPtr buttonConfig, int enabled);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetButtonConfigVisible(IntPtr buttonConfig);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetButtonConfigVisible(IntPtr buttonConfig, int visible);
        /// <summary>
        /// Passes the whole collection pointer back along with a persist flag, tying it to the
        /// pointer obtained from the getters above.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetButtonConfigs(IntPtr buttonConfigs, int persist);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDriverXmlCertificate([MarshalAs(UnmanagedType.LPUTF8Str)] string path);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDriverLicenseString([MarshalAs(UnmanagedType.LPUTF8Str)] string license);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetPromoScreenFromPath([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int number, int orientation, int screenTime);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int DeletePromoScreen(int number, int orientation);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int ResetDevice();
        /// <summary>
        /// The seven arguments are positional; the only converted one is the path in the middle,
        /// which is marshalled to UTF-8.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetContinuousScrollMode(int numberOfPages, int numberOfTiles, int startTileNumber, int startTileOffset, [MarshalAs(UnmanagedType.LPUTF8Str)] string path, int width, int height);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetContinuousScrollTileNumber(int tileNumber, int numberOfTiles, int offset);
        /// <summary>
        /// The image is a caller-owned pointer that must stay valid for the duration of the call.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetContinuousScrollTile(IntPtr image, int tileNumber, int pageNumber, int numberOfTiles);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetContinuousScrollTileFromPath(IntPtr path, int tileNumber, int pageNumber, int numberOfTiles);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDocumentViewing(IntPtr tile, int pageNumber, int numberOfPages);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDocumentViewingFromPath(IntPtr path, int pageNumber, int numberOfPages);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignBackground(IntPtr image);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignBackgroundAndPageNumber(IntPtr image, int page, int numberOfPages);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignBackgroundFromPath(IntPtr path);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignText([MarshalAs(UnmanagedType.LPUTF8Str)] string text, int fontSize);
        /// <summary>
        /// The managed string is copied into a temporary unmanaged UTF-8 buffer for the call; the
        /// managed original is not altered.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetAdminKeyToUnlockDevice([MarshalAs(UnmanagedType.LPUTF8Str)] string text);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignFinishedIsEnabled(int enabled);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetSignFinishedIsEnabled();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignFinishedMillisecondsTimeout(int enabled);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetSignFinishedMillisecondsTimeout();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignTimeoutMilliseconds(int enabled);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetSignTimeoutMilliseconds();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetKeyForRealTimeDecryptionFromPemPath([MarshalAs(UnmanagedType.LPUTF8Str)] string pemPath);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignCertFromStore([MarshalAs(UnmanagedType.LPUTF8Str)] string commonName);
        /// <summary>
        /// Both the file path and the password are marshalled as separate temporary UTF-8 strings.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignCertFromPkcs12Path([MarshalAs(UnmanagedType.LPUTF8Str)] string p12Path, [MarshalAs(UnmanagedType.LPUTF8Str)] string password);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignKeyFromPemPath([MarshalAs(UnmanagedType.LPUTF8Str)] string pemPath);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignCertToDefault();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureImageAlignment(int alignment);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetSignatureImageAlignment();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureImageResizeOption(int resizeOption);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetSignatureImageResizeOption();
        /// <summary>
        /// Double maps to a native 64-bit floating-point value in both directions.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureImageLineWidth(Double lineWidth);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern Double GetSignatureImageLineWidth();
        /// <summary>
        /// UInt32 keeps colours unsigned, so a value with the top bit set, such as 0xFF000000,
        /// stays 4278190080 instead of becoming negative.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureImageLineColor(UInt32 lineColor);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern UInt32 GetSignatureImageLineColor();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetSignatureImageBackgroundColor(UInt32 backgroundColor);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern UInt32 GetSignatureImageBackgroundColor();
        /// <summary>
        /// Display dimensions come back as ints, while the millimetre variants below return Double.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceDisplayWidth();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceDisplayHeight();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern Double GetDeviceDisplayWidthInMillimeters();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern Double GetDeviceDisplayHeightInMillimeters();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceDisplayWidthSansButtonBar();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceDisplayHeightSansButtonBar();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceFreeRamSize();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceTouchWidth();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceTouchHeight();
        /// <summary>
        /// Device text such as the serial number, names and firmware version is returned as raw
        /// pointers, leaving decoding and lifetime to the caller.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceSerialNumber();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceVendorId();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceProductId();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceProductName();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceVendorName();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceFirmwareVersion();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDevicePadOpenState();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceCryptoIdInfo();
        /// <summary>
        /// Returns a crypto-id family. Its entries are the pointers that the set, description and
        /// length accessors below take.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceCryptoIds();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDeviceCryptoId(IntPtr cryptoId);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetCryptoIdDescription(IntPtr cryptoId);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetCryptoIdPadCertLength(IntPtr cryptoId);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetCryptoIdPadNotaryLength(IntPtr cryptoId);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceNotaryKeys();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceFeatures();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceState();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int GetDeviceTransPortProtocol();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDeviceDisplayOrientation(int orientation);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDeviceBrightness(int brightness);
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetDeviceTransPortProtocol(int protocol);
        /// <summary>
        /// Size information is returned as a pointer rather than a marshalled struct, so the caller
        /// must read the layout the native side writes.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceDisplaySize();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDeviceDisplaySizeSansBar();
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern IntPtr GetDevicePixelSize();
        /// <summary>
        /// The address is marshalled to UTF-8, while the type and port are passed as plain
        /// integers.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetCommunicationType(int type, [MarshalAs(UnmanagedType.LPUTF8Str)] string address, int port);
        /// <summary>
        /// All five values are passed as unchecked integers in declaration order.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int SetPalette(int buffer, int startLineNo, int endLineNo, int xStartPosPalette0, int xStartPosPalette1);
        /// <summary>
        /// Only a pointer is passed. The caller supplies and keeps valid a buffer of the length the
        /// native export reads, pinned if it is managed memory.
        /// </summary>
        [DllImport("SigDeviceAPI.WrapperNE.dll")] public static extern int UpdatePaletteColors(int buffer, IntPtr _12octets);
    }
}
