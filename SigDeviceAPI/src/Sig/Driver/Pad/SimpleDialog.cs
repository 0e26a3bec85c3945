using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using Sig.DeviceCom.PenData;
using Sig.Driver.RLE;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Sig.Driver.Pad
{
    /// <summary>
    ///     Shows the SimpleDialog mode and provides the possibility to create an image to draw on.
    /// </summary>
    internal static class SimpleDialog
    {
        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A single fixed resource name is used for each image upload, so a new upload replaces the
        /// old one and memory does not fill up.
        /// </summary>
        private const string ResourceName = "SimpleDialog_soi";
        private const int MAX_ALLOWED_CMD_STRING_LENGTH = 20;

        /// <summary>
        /// Text for CreateText is cut to this many ASCII characters.
        /// </summary>
        private const int MAX_ALLOWED_DLG_TEXT_LENGTH = 54;

        static object ComLock => State.ComLock;
        static USBDeviceInfo DevInfo => DeviceState.USBDeviceInfo;
        /// <summary>
        /// Refreshed on each Start. It stays null until then, and in that case
        /// SelectExistingFileOnPad treats every file as missing.
        /// </summary>
        public static List<string> filesAvailableOnPad;
        /// <summary>
        ///     Starts the simple dialog mode creating a image to draw on.
        /// </summary>
        public static Error Start()
        {
            logger.Debug("Initializing simple dialog mode ...");
            var result = Error.SUCCESS;
            // Listeners are stopped before the file list is read and the mode is switched, so pen
            // reports do not get mixed into those replies.
            ListenerBase.StopAnyListener();

            lock (ComLock)
            {
                filesAvailableOnPad = FileSystem
                    .GetList()
                    .Map(x => x.Name)
                    .ToList();
                result = ModeSwitch.ToSimpleDialog();
            }
            if (result == Error.SUCCESS)
            {
                // A listener is created only after a successful mode switch, and outside the lock.
                SetUpPenListener();
            }
            return result;
        }

        internal static void SetUpPenListener()
        {
            State.PenListener = new PenListener();
        }

        /// <summary>
        /// Packs the colour into 16 bits: red in bits 0-4, green in bits 5-10 and blue in bits
        /// 11-15. For example, (255,0,0) gives 0x001F and (0,0,255) gives 0xF800.
        /// </summary>
        static private ushort RGB888ToRGB565(Color clr)
        {
            var G = (clr.G >> 2) & 0x3F;
            var R = (clr.R >> 3) & 31;
            var B = (clr.B >> 3) & 31;

            G <<= 5;
            B <<= 11;

            return (ushort)(R | G | B);
        }

        /// <summary>
        ///     Sets the image to show on the LCD screen.
        /// </summary>
        internal static Error UploadImage(Bitmap bitmap, ushort XPos, ushort YPos, SelectBuf renderToFramebuffer)
        {
            lock (ComLock)
            {
                // The stream begins with the 65-byte configuration header from BuildUploadCommand,
                // and the image data follows it.
                var uploadStream = BuildUploadStream(FileType.Image, XPos, YPos, renderToFramebuffer);
                FillUploadStreamWithBitmap(uploadStream, bitmap);
                return Upload(uploadStream);
            }
        }

        /// <summary>
        ///     Sets an existing image or font file on the LCD screen of the pad.
        /// </summary>
        /// <param name="filePath">Image or Font (.sof) file to upload to signature pad.
        /// With Filepath.fileExt [soi, sof, bmp, png].
        /// .soi is Sigma HW buffer format. If a .soi file is selected, then
        /// all other information may be blank except for the resourceName field because
        /// the width, height and number of pages are automatically derived from the .soi file.
        /// If a .bmp or .png is selected then the image is automatically compressed into the .soi file format for
        /// use on the hardware.
        /// .sof is Segoe File Format used for Speed Sign displays.</param>
        /// <param name="fileType">Is this file an image or a font.</param>
        /// <param name="XPos">Top left x coordinate of image.</param>
        /// <param name="YPos">Top left y coordinate of image.</param>
        /// <param name="renderToFramebuffer">This refers to selecting which buffer the image should be displayed: 
        /// Foreground: Buffer 1; Background: Buffer 0; Both Background + Foreground: Buffer 0 & 1. 
        /// For 256x128 displays (SigDisplay 500), it is better to always show a full screen background image and only 
        /// use foreground. Because the LCD refresh is so slow on e.g. 256x128 displays, then if the display
        /// is showing some background + some foreground image and the foreground is changed, then it will first
        /// remove the old foreground and then update the foreground again. This avoids the blink that is encountered 
        /// when avoiding this. Due to this behaviour (also HW limitation), only use foreground for the Signature Speed Sign
        /// which is the only 256x128 LCD used with SigmaPad's at the moment.</param>
        /// <param name="fileUploadOption">Clear the Pad's File System, which will delete all the files. Note that this is not recommended for the Signature Speed Sign project due to slow transfer speed. 
        /// Use ExistingFile if the file is already the one desired to be uploaded as it saves time to not
        /// send the file if it is already on the pad.
        /// NewFile is useful when sending a file that is not already stored on the pad.</param>
        internal static Error UploadImage(string filePath, FileType fileType, ushort XPos, ushort YPos,
            SelectBuf renderToFramebuffer, SimpleDialogFileLoadOptions fileUploadOption)
        {
            lock (ComLock)
            {
                // With ExistingFile, a selection on the pad that succeeds skips the upload. Any
                // failure falls through to a full upload from disk.
                if (fileUploadOption == SimpleDialogFileLoadOptions.ExistingFile)
                {
                    var selectError = SelectExistingFileOnPad(filePath, (ushort)XPos, (ushort)YPos, renderToFramebuffer);
                    if (selectError == Error.SUCCESS)
                    {
                        return selectError;
                    }
                }

                // For ExistingFile this check runs only after the lookup on the pad has failed, so
                // a file that is on the pad does not also have to exist locally.
                if (!File.Exists(filePath))
                {
                    logger.Warn("File not found.");
                    return Error.FileNotFound;
                }

                var uploadStream = BuildUploadStream(fileType, (ushort)XPos, (ushort)YPos, renderToFramebuffer);
                if (fileType == FileType.Image)
                {
                    // The file names returned by the fill methods are ignored; Upload always uses
                    // ResourceName.
                    FillUploadStreamWithImage(uploadStream, filePath);
                }
                else
                {
                    FillUploadStreamWithSOF(uploadStream, filePath);
                }
                return Upload(uploadStream);
            }
        }

        private static Error Upload(MemoryStream uploadStream)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }
                var length = (uint)uploadStream.Length;

                // Order matters: allocate the transfer RAM, write the whole stream, then reload
                // from it. Stop at the first step that fails.
                var error = Memory.Allocate(length);
                if (error != Error.SUCCESS)
                {
                    return error;
                }

                var directWriter = new WelrarenComBlockDirectWriter(uploadStream);
                // Only one block is written here, which assumes the whole stream fits in that
                // block.
                error = Memory.Write(directWriter.GetOneTransferRAMBlock());
                if (error != Error.SUCCESS)
                {
                    return error;
                }

                error = ReloadBitmapFromBuffer.Start(DevInfo.DeviceHandle, ResourceName, length);
                return error;
            }
        }

        private static MemoryStream BuildUploadStream(FileType fileType, uint XPos, uint YPos, SelectBuf renderToFramebuffer)
        {
            var uploadCommand = BuildUploadCommand(fileType, (ushort)XPos, (ushort)YPos, renderToFramebuffer);
            var uploadStream = new MemoryStream();
            uploadStream.Write(uploadCommand, 0, uploadCommand.Length);
            return uploadStream;
        }

        private static string FillUploadStreamWithSOF(MemoryStream uploadStream, string filePath)
        {
            string fontFileName = "SimpleDialog_sof"; //Always use the same file name, so as not to fill up memory.
            // The comparison is case-sensitive, so ".SOF" throws NotSupportedException.
            if (".sof" != Path.GetExtension(filePath))
            {
                throw new NotSupportedException();
            }
            using var sof = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            sof.Seek(0, SeekOrigin.Begin);
            sof.CopyTo(uploadStream);
            return fontFileName;
        }

        private static void FillUploadStreamWithBitmap(MemoryStream uploadStream, Bitmap bitmap)
        {
            var encoder = new BitmapRLEEncoding();
            var encodedBitmapStream = encoder.Encode(bitmap, DisplayOrientation.DEG_0);
            encodedBitmapStream.Seek(0, SeekOrigin.Begin);
            encodedBitmapStream.CopyTo(uploadStream);
        }

        private static string FillUploadStreamWithImage(MemoryStream uploadStream, string filePath)
        {
            string imageFileName = ResourceName; //Always use the same file name, so as not to fill up memory.
            var extension = Path.GetExtension(filePath);
            // A .soi file is already in the pad format and is copied as it is. Any other file goes
            // through GDI+ and RLE encoding.
            if (".soi" == extension)
            {
                using var soi = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                soi.Seek(0, SeekOrigin.Begin);
                soi.CopyTo(uploadStream);
                return imageFileName;
            }

            var image = Image.FromFile(filePath);
            // Creating a new Bitmap makes a copy that does not depend on the source file, so the
            // image can be disposed and the file handle released.
            var opaqueImage = new Bitmap(new Bitmap(image));
            image.Dispose();
            FillUploadStreamWithBitmap(uploadStream, opaqueImage);
            return imageFileName;
        }

        private static Error SelectExistingFileOnPad(string fileNameWithExtension,
            ushort XPos, ushort YPos, SelectBuf renderToFramebuffer)
        {
            var fileNameOnly = Path.GetFileName(fileNameWithExtension);
            if (filesAvailableOnPad?.Contains(fileNameOnly) != true)
            {
                logger.Warn("File does not exist on pad.");
                return Error.FileNotFoundOnDevice;
            }

            // A .sof file selects a font. Anything else is loaded as an image, and the position
            // and buffer are used only in that case.
            if (".sof" == Path.GetExtension(fileNameOnly))
            {
                return SelectExistingFontFile(fileNameOnly);
            }
            else
            {
                return LoadExistingImage(fileNameOnly, XPos, YPos, renderToFramebuffer);
            }
        }

        private static byte[] BuildUploadCommand(FileType fileType, ushort xPos, ushort yPos, SelectBuf renderToFramebuffer)
        {
            // Header layout: byte 0 is the type (1 for an image, 2 for a font), bytes 1-2 are X
            // and bytes 3-4 are Y in host byte order (little-endian on x86), byte 5 is the target
            // buffer. The remaining bytes stay zero.
            byte[] ImageConfig = new byte[65];
            if (fileType == FileType.Image)
            {
                ImageConfig[0] = 0x01;
            }
            else
            {
                ImageConfig[0] = 0x02;
            }
            byte[] xPosB = BitConverter.GetBytes(xPos);
            byte[] yPosB = BitConverter.GetBytes(yPos);
            xPosB.CopyTo(ImageConfig, 1);
            yPosB.CopyTo(ImageConfig, 3);

            // Convert.ToByte throws if the enum value is above 255.
            ImageConfig[5] = Convert.ToByte(renderToFramebuffer);
            return ImageConfig;
        }

        /// <summary>
        /// Loads a *.soi image file from the filesystem on the Sigma LCM to the display.
        ///     *.soi format is protected by the Sigma File System.
        /// </summary>
        /// <remarks>
        /// This method can deselect a previously loaded font file.
        /// </remarks>
        /// <param name="docPageFile">*.soi documentPage FilePath. Note that no documentPage is given to the LoadExistingImage HID command
        /// since this is already protected from configuration 
        /// </param>
        internal static Error LoadExistingImage(string docPageFile, ushort xPos, ushort yPos, SelectBuf renderToFramebuffer)
        {
            // All simple-dialog commands use command 220. The subcommand picks the operation.
            var cmd = new TPadCommandSimpleDialogSetExistingImage
            {
                Command = 220,
                SubCommand = 105,
                Xpos = xPos,
                Ypos = yPos,
                renderFramebuffer = (byte)renderToFramebuffer,
                ResourceName = docPageFile.ToAsciiMax20(),
            };

            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }
                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, HidEndpointID.Default, cmd);
                if (response == null)
                {
                    logger.Error("Loading this image failed.");
                    return Error.GENERAL_FAILURE;
                }
                var error = (Error)response.Value.CmdParam;
                if (error != Error.SUCCESS)
                {
                    logger.Error("Error: {error}", new { error, response, docPageFile, xPos, yPos, renderToFramebuffer });
                }
                return error;
            }
        }

        /// <summary>
        /// Show background image and clear the buffers by filling color.
        /// </summary>
        public static Error FillScreen(Color? color, SelectBufClearOption selectBufClearOption)
        {
            // A null colour defaults to gray.
            color = color ?? Color.Gray;
            var colour = RGB888ToRGB565(color.Value);

            var cmd = new TPadCommandSimpleDialogfillscreen
            {
                Command = 220,
                SubCommand = 99,
                colour = colour,
                Selectbuffer = (byte)selectBufClearOption,
            };
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }
                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, HidEndpointID.Default, cmd);
                if (response == null)
                {
                    logger.Error("Filling the screen failed.");
                    return Error.GENERAL_FAILURE;
                }
                var error = (Error)response.Value.CmdParam;
                if (error != Error.SUCCESS)
                {
                    logger.Error("Error: {error}", new { error, response, color, selectBufClearOption });
                }
                return error;
            }
        }

        /// <summary>
        /// Copy the given selected buffers from frame buffer. The display can be refreshed to show the copied images support partial windows LCM update and alpha blending.
        /// </summary>
        /// <param name="selectedBuffers">Copy the given selected buffers from frame buffer. The display can be refreshed to show the copied images on the LCM.</param>
        public static Error UpdateDisplay(CopyBufOption selectedBuffers)
        {
            var cmd = new TPadCommandSimpleDialogUpdateDisplay
            {
                Command = 220,
                SubCommand = 0x75,
                Parameter = Convert.ToByte(selectedBuffers)
            };
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("Device not set.");
                    return Error.DeviceNotConnected;
                }

                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, HidEndpointID.Default, cmd);
                if (response == null)
                {
                    logger.Error("Updating the display failed.");
                    return Error.GENERAL_FAILURE;
                }
                var error = (Error)response.Value.CmdParam;
                if (error != Error.SUCCESS)
                {
                    logger.Error("Failed updating the display: {error}", new { error, response, selectedBuffers });
                }
                return error;
            }
        }

        /// <summary>
        /// Select an existing font file (Segoe File Format (.sof)).
        /// Call this command before CreateText().
        /// </summary>
        /// <param name="fontFileName">*.soi documentPage FilePath. Note that no documentPage is given to the LoadExistingImage HID command
        /// since this is already protected from configuration</param>
        public static Error SelectExistingFontFile(string fontFileName)
        {
            var cmd = new TPadCommandSimpleDialogSetExistingSOF
            {
                Command = 220,
                SubCommand = 70,
                ResourceName = fontFileName.ToAsciiMax20()
            };

            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }
                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, HidEndpointID.Default, cmd);
                if (response == null)
                {
                    logger.Error("Selecting this font file failed. {fontFileName}", fontFileName);
                    return Error.GENERAL_FAILURE;
                }
                var error = (Error)response.Value.CmdParam;

                if (error != Error.SUCCESS)
                {
                    logger.Error("Failed selecting a font file: {error}", new { error, response, fontFileName });
                }
                return error;
            }
        }

        /// <summary>
        ///     Shows the given text on a coordinate with a given color and a background color, using the currently logged Segoe font.
        /// </summary>
        /// <param name="text">The text to show.</param>
        /// <param name="xPos">The starting x position in the image (Use 16 pixel increments, x=0, x=16, x=32 etc.)</param>
        /// <param name="yPos">The starting y position in the image.</param>
        /// <param name="color">The text color.</param>
        /// <param name="bgmColor">The text background color.</param>
        public static Error CreateText(string text, ushort xPos, ushort yPos, Color color, Color bgmColor)
        {
            var cmd = new TPadCommandSimpleDialogCreatetext
            {
                Command = 220,
                SubCommand = 116,
                Xpos = xPos,
                Ypos = yPos,
                colour = RGB888ToRGB565(color),
                BGMcolour = RGB888ToRGB565(bgmColor),
                ResourceName = text.ToAscii(MAX_ALLOWED_DLG_TEXT_LENGTH),
            };
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, HidEndpointID.Default, cmd);
                if (response == null)
                {
                    return Error.GENERAL_FAILURE;
                }
                var error = (Error)response.Value.CmdParam;

                if (error != Error.SUCCESS)
                {
                    logger.Error("Failed to create text: {error}", new { error, response, text, xPos, yPos, color, bgmColor });
                }
                return error;
            }
        }

        private static (Error, TPadResponseSimpleDialogGetPenState?) ParsePenEvents(Error error, TPadResponseData response)
        {
            try
            {
                // This throws when the payload is shorter than 4 bytes; the catch below turns that
                // into GENERAL_FAILURE. The copied array is never used, and the mode state is read
                // from the full payload.
                var payload = new byte[response.PayLoad.Length - 4];
                System.Array.Copy(response.PayLoad, 1, payload, 0, payload.Length);

                var mode = response.PayLoad.ToStructure<TPadResponseSimpleDialogModeState>();
                if (mode == null)
                {
                    logger.Error("Could not get the mode state.");
                    return (Error.GENERAL_FAILURE, null);
                }
                // The pad status passed in is returned together with the touch state.
                return (error, mode.Value.touchevent);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return (Error.GENERAL_FAILURE, null);
            }
        }

        /// <summary>
        /// Get the pen events in TouchType SimpleDialog mode.
        /// </summary>
        /// <returns></returns>
       internal static (Error, TPadResponseSimpleDialogGetPenState?) GetPenEvents()
        {
            var error = Error.SUCCESS;
            TPadResponseData? response;   
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return (Error.DeviceNotConnected, null);
                }
                // Command 39 with parameter 14 asks the pad for its simple-dialog state, which
                // includes the touch event.
                var command = new TPadDefaultCommand
                {
                    Command = 39,
                    Parameter = 14
                };
                response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, HidEndpointID.Default, command);
                if (response == null)
                {
                    return (Error.GENERAL_FAILURE, null);
                }

                error = (Error)response.Value.CmdParam;
                if (error != Error.SUCCESS)
                {
                    logger.Error("Error getting pen events: {error}", new { error, response });
                    return (error, null);
                }

            }
            // The payload is parsed outside the lock, because only the response value is used from
            // this point on.
            if (response.Value.PayLoad != null)
            {
                return ParsePenEvents(error, response.Value);
            }
            else
            {
                return (error, null);
            }
        }
    }
}
