using LanguageExt;
using SkiaSharp;
using Sig.DeviceAPI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Sig.DeviceAPI
{

    /// <summary>
    /// Almost every operation returns an Error code rather than throwing; SUCCESS is 0.
    /// </summary>
    public interface IDriver
    {
        int SignFinishedMillisecondsTimeout { get; set; }
        /// <summary>
        /// Default value == true, no need to change
        /// only in automatic tests you can set it to false
        /// </summary>
        bool IsSignFinishedEnabled { get; set; }

        /// <summary>For pad and pen events.</summary>
        event EventHandler SignStarted;
        /// <summary><para>For pad and pen events.</para><para>Not used with SimpleDialog.</para></summary>
        event EventHandler SignFinished;
        /// <summary>For pad and pen events.</summary>
        event EventHandler SignImgChanged;
        /// <summary>
        /// Raised for pad buttons; ButtonKind identifies which button.
        /// </summary>
        event EventHandler<ButtonEventArgs> ButtonEvent;
        event EventHandler<PenEventArgs> PenEvent;
        event EventHandler<ScrollEventArgs> ScrollEvent;
        IDeviceProperties DeviceProperties { get; }

        /// <summary>
        /// Returns all connected pads as an array.
        /// </summary>
        /// <param name="deviceNames">Returns the name of each connectec pad found.</param>
        /// <returns>Result value.</returns>
        Error DeviceSearch(out string[] deviceNames, int guiOption, FilterDeviceKind DeviceFilter = FilterDeviceKind.dkPriraVo);

        /// <summary>
        /// Selects a pad based on its name (pad string). 
        /// Example (0x0403/0xC520: "serial=L12345678").
        /// </summary>
        /// <param name="deviceName">Pad name (also called pad string) such as 0x0403/0xC520: "serial=L12345678".</param>
        Error SetDevice(string deviceName);

        /// <summary>
        /// Reads the button bar configuration for the current mode.
        /// </summary>
        Error GetButtonConfig(out ButtonBar buttonBar);

        /// <summary>
        /// Reads the button bar configuration for the given mode.
        /// </summary>
        Error GetButtonConfig(out ButtonBar buttonBar, ButtonBarMode buttonBarMode);

        /// <summary>
        /// When persist is false, the configuration is not stored beyond the current session.
        /// </summary>
        Error SetButtonConfig(ButtonBar buttonBar, bool persist = false);

        /// <summary>
        /// Same default filter as DeviceSearch; count gives the number of names returned.
        /// </summary>
        Error EnumerateDevices(out string[] deviceNames, out int count, FilterDeviceKind DeviceFilter = FilterDeviceKind.dkPriraVo);

        /// <summary>
        /// Takes a short language name instead of the Language enum.
        /// </summary>
        Error SetLanguage(string shortLangName);

        Error SetLanguage(Language lang);

        /// <summary>
        /// Unlocks a pad locked with an admin key; see the ADMINKEY and PAD_IS_LOCKED error codes.
        /// </summary>
        Error UnlockDevice(String adminKey);

        Error CopyFileFromDevice(string deviceFile, string localSavePath);

        Error CopyFileToDevice(string path, string deviceFile);

        Error GetFileInfo(out List<PadFileInfo> fileList);

        Error DeleteFileFromPad(string filenName);

        Error RenameFileOnPad(string existingFilename, string newFilename);

        /// <summary>
        /// The slot number and orientation identify a promo screen; RemovePromoscreen uses the same
        /// pair.
        /// </summary>
        Error UploadPromoScreen(string file, int number, DisplayOrientation orientation, int screenTime);

        Error RemovePromoscreen(int number, DisplayOrientation orientation);

        /// <summary>
        /// deviceStatus is the result; the return value only says whether the check could run.
        /// </summary>
        Error CheckConnectedDevice(string padString, out bool deviceStatus);

        Error CalibrateSensor();

        Error ClearLcd();

        Error ResetDevice();

        /// <summary>
        /// SignMode values equal the matching DeviceMode numbers.
        /// </summary>
        Error StartSignatureMode(SignMode mode);

        Error StopSignatureCapture();

        /// <summary>
        /// Sets the key used to decrypt data in real time.
        /// </summary>
        IRealTimeDecryption RealTimeDecryption { get; }

        /// <summary>
        /// Sets the certificate from parameters, a PKCS#12 file, the certificate store or a PEM
        /// file.
        /// </summary>
        ISetCertificate SetCertificate { get; }

        Error SetSignBackground(string filePath);
        Error SetSignBackground(Bitmap bitmap);

        Error SetSignText(string text, int fontSize);

        /// <summary>
        /// Sets the area in which the user signs.
        /// The parameters are given as multiples of 8, since the signature
        /// terminal and therefore drawing area are divided into 8x8 pixel
        /// blocks. If you are on a device with a vimotion sign layout
        /// then the pixel size might be 3x3 instead.
        /// Specify only a column and row: In default left alignment. Width and height: Use automatic determination.
        /// </summary>
        Error SetSignatureRectangle(int column, int row, int width, int height, object Handle = null);

        /// <summary>
        /// Sets the area in which the user signs.
        /// The parameters are given as multiples of 8, since the signature
        /// terminal and therefore drawing area are divided into 8x8 pixel
        /// blocks. If you are on a device with a vimotion sign layout
        /// then the pixel size might be 3x3 instead.
        /// Specify only a column and row and not width and height to have the Sign Component automatically determine your width and height.
        /// </summary>
        Error SetSignatureRectangle(int column, int row, int width, int height, int scrollColumn, int scrollRow, SignRectOption scrollOption, SignRectScrollCorrect scrollCorrect = SignRectScrollCorrect.None);

        /// <summary>
        /// pageNumber and numberOfPages describe the position in the document shown on the pad.
        /// </summary>
        Error SetDocumentViewing(Bitmap image, int pageNumber, int numberOfPages);

        Error SetDocumentViewing(string path, int pageNumber, int numberOfPages);

        /// <summary>
        /// Writes the signature image to savePath, using ReadSignatureImageOptions.
        /// </summary>
        Error ReadSignatureImage(int width, int height, string savePath);

        Error ReadSignatureImage(int width, int height, out Bitmap bitmap);

        /// <summary>
        /// You can influence how the image will be read with the properties of this interface, e.g. <see cref="ReadSignatureImage(int,int,out System.Drawing.Bitmap)"/>
        /// and <see cref="ReadSignatureImage(int,int,string)"/>.
        /// </summary>
        IReadSignatureImageOptions ReadSignatureImageOptions { get; }

        Error ReadSignatureNotaryInfo(out string notaryInfo);

        Error ReadSignaturePublicNotaryKey(out string key);

        Error ReadSignaturePublicNotaryKey(out byte[] key);


        /// <summary>
        /// From the Tops Draw Lib doc:
        /// <para>Reads the SignCrypt certificate</para>
        /// <para>The str target buffer for the certificates content
        /// The sflag shows, if the certificate was aquired, using Software signature or Hardware signature.
        /// If this value is TRUE, the certificate contains no fingerprint information
        /// If this value is FALSE, the certitifcate includes a fingerprint - SHA256</para>
        /// <para>Important:
        /// Note, that the target buffer must be allocated with at least 2000 bytes, to get
        /// all data from the cert.</para>
        /// </summary>
        Error ReadSignatureCertificate(out X509Certificate2 certificate, bool swSign = true);

        /// <summary>
        /// Returns the document hash, which was originally sent with <see cref="SetFinalDocumentHash(byte[], bool)"/> or
        /// <see cref="IDriver.SetPreliminaryDocumentHash(byte[])"/>.
        /// (Knowing this hash is important in case you want to use the encrypted biometric data).
        /// </summary>
        /// <param name="signedHash"></param>
        Error ReadSignatureSignedDocumentHash(out byte[] signedHash);

        Error ReadSignatureRTC(out System.DateTime time);

        /// <summary>
        /// The format value selects the output layout; 0 is the default.
        /// </summary>
        Error ReadSignatureBiometricData(out string biodata, int format = 0);

        Error GetEncryptedAESKey(out byte[] encryptedAesKey);

        /// <summary>
        /// The preliminary document hash is needed to decrypt the AES key, so it must match the one
        /// set before signing.
        /// </summary>
        Error DecryptAESKey(out byte[] aesKey, byte[] encryptedAesKey, byte[] preliminaryDocumentHash, RSAParameters rsaParameters);

        Error DecryptAESKey(out byte[] aesKey, byte[] encryptedAesKey, byte[] preliminaryDocumentHash, string pathToPem);

        /// <summary>
        /// Decrypts the biometric data with the AES key returned by DecryptAESKey.
        /// </summary>
        Error DecryptBiometricData(out string biodataXYFLT, string encryptedBioDataXYFLT, byte[] aesKey);

        /// <summary>
        /// softwareSign selects a software rather than a hardware signature; see
        /// ReadSignatureCertificate.
        /// </summary>
        Error SetFinalDocumentHash(byte[] hash, bool softwareSign);

        /// <summary>
        /// Must be set before capture if the encrypted biometric data is to be decrypted later.
        /// </summary>
        Error SetPreliminaryDocumentHash(byte[] hash);

        /// <summary>
        /// Switches the pad into simple dialog mode
        /// Only in this mode buffers can be switched and image data can be entered to unused buffer
        /// </summary>
        Error SetSimpleDialogMode();

        /// <summary>
        /// Loads an image file with the given filename into the pads memory and
        /// draws it at the given position in the specified buffer.
        /// </summary>
        Error SetSimpleDialogResourceImage(string fileName, int column, int row, SelectBuf buffer, SimpleDialogFileLoadOptions fileUploadOption);

        /// <summary>
        /// Draws a bitmap instead of a file already stored on the pad.
        /// </summary>
        Error SetSimpleDialogResourceImage(Bitmap bitmap, int column, int row, SelectBuf buffer);

        Error SetSimpleDialogResourceFont(string fontPath, SimpleDialogFileLoadOptions loadOption);

        /// <summary>
        /// The flags select the current buffer, the shadow buffer or both.
        /// </summary>
        Error SetSimpleDialogClearDisplay(SelectBufClearOption buffersToClear);

        /// <summary>
        /// The option decides whether to switch buffers or copy between them.
        /// </summary>
        Error UpdateSimpleDialogDisplay(CopyBufOption copyBufOption);

        /// <summary>
        /// column and row are pad display coordinates.
        /// </summary>
        Error CreateSimpleDialogText(string text, int column, int row, Color textColor, Color backgroundColor);

        /// <param name="pageWidth">Document page width in pixels may vary from 808 pixels to unlimited.</param>
        /// <param name="tileHeight">Tile height in pixels must not be larger than 702 pixels.</param>
        Error SetContinuousScrollMode(int numberOfPages, int numberOfTiles, int startTileNumber, int startTileOffset, string buttonText, int tileWidth, int tileHeight = 702);

        /// <param name="imagePath">612 x 512 Image size (width, hight).</param>
        Error UploadContinuousScrollTile(string imagePath, int tileNumber, int pageNumber, int numberOfTiles);

        /// <param name="image">612 x 512 Image size (width, height).</param>
        Error UploadContinuousScrollTile(Bitmap image, int tileNumber, int pageNumber, int numberOfTiles);

        /// <summary>
        /// Moves the scroll position to a tile, using an offset within that tile.
        /// </summary>
        Error SetContinuousScrollTileNumber(int tileNumber, int numberOfTiles, int offset);

        Error SetCustomerLogoMode();

        /// <summary>
        /// Loads a digital certificate (license).
        /// A license must be loaded, for example, to use the settings "Real-Time Display",
        /// "Support of Automation Tools", and "Simple Dialog Functions".
        /// </summary>
        /// <param name="file">Digital certificate (license) file.</param>
        Error LoadLicense(string file);
        /// <summary>
        /// Same as LoadLicense, but takes the license content as a string instead of a file.
        /// </summary>
        Error LoadLicensestring(string str);

        /// <param name="imageFile">Bitmap or Jpeg.</param>
        /// <param name="SOIFile">SOI file (SI-PAD specific).</param>
        Error ConvertImageToSoi(string imageFile, string SOIFile);

        /// <param name="SOIFile">SOI file (SI-PAD specific).</param>
        /// <param name="imageFile">Bitmap or Jpeg.</param>
        Error ConvertSoiToImage(string SOIFile, string imageFile);


        /// <summary>
        /// Applies palettes to a range of display lines in the selected buffer.
        /// </summary>
        Error SetPalette(SelectBuf buffer, int startLineNo, int endLineNo, int xStartPosPalette0, int xStartPosPalette1);

        /// <summary>
        /// Replaces the palette colors for the selected buffer.
        /// </summary>
        Error UpdatePaletteColors(SelectBuf buffer, SKColor[] colors);

        /// <summary>
        /// startLineNo identifies the palette, as given to SetPalette.
        /// </summary>
        Error DeletePalette(SelectBuf buffer, int startLineNo);

        /// <summary>
        /// Returns true, if the signature pad has an LCD with color support.
        /// </summary>
        bool IsColorPad();

        /// <summary>
        /// Enables or disables the sign rectangle on a tablet PC.
        /// </summary>
        Error EnableTabletPcSignRectangle(bool flag);

        Error CloseTabletPcSignRectangle();
    }


}
