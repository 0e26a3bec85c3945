/*
 * Drives a signature pad in simple dialog mode. Start records the names of the files already on
 * the pad, switches the pad's mode and then starts a pen listener. The upload methods build a
 * 65-byte command header in a memory stream and append either a file's raw bytes or an SOI
 * encoding of an image. Upload then allocates pad memory of the stream's length, writes the stream
 * and asks the pad to reload the bitmap from that buffer. Selecting a file already on the pad
 * depends on the name list filled by Start, and each device call runs under the device's lock.
 */
using LanguageExt;
using SkiaSharp;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Sig.CustomExtensions;
using Sig.DeviceAPI.Internal.RLE;
using Sig.DeviceCom;
using static System.BitConverter;
using static System.Convert;
using static System.IO.Path;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    /// <summary>
    /// Simple Dialog Mode i.e. the signature capturing is done while the pad is in the simple dialog mode.
    /// </summary>
    static partial class SimpleDialog
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Name under which the uploaded buffer is reloaded on the pad; the image fill also returns
        /// it as its result name.
        /// </summary>
        const string ResourceName = "SimpleDialog_soi";
        const int MAX_ALLOWED_CMD_STRING_LENGTH = 20;
        const int MAX_ALLOWED_DLG_TEXT_LENGTH = 54;

        /// <summary>
        /// One static list shared by all devices, so it holds the names from the most recent Start
        /// call; it stays null until Start has run once.
        /// </summary>
        internal static List<string> filesAvailableOnPad;

        /// <summary>
        /// Takes the file list before switching modes, then returns the mode-switch error as the
        /// left value or, on success, the timer from the pen listener.
        /// </summary>
        internal static Either<Error, Timer> Start(this Device device, Action<PenEventArgs> onPenEvent)
        {
            logger.Debug("Start simple dialog mode.");
            lock (device.GetLock())
            {
                Seq<FileItem> fileList = FileSystem.GetFileList(device);
                filesAvailableOnPad = fileList.Map(x => x.Name).ToList();

                Error errorProp = ModeSwitch.ToSimpleDialog(device);
                return errorProp != Error.SUCCESS ? errorProp : TimerListener.StartPenListener(device, onPenEvent);
            }
        }


        #region Convert Color classes.
        /// <summary>
        /// Packs red into bits 0-4, green into bits 5-10 and blue into bits 11-15; for example
        /// (255, 128, 0) gives 31 | (32 &lt;&lt; 5) | 0 = 0x041F.
        /// </summary>
        private static ushort ToRgb565(SKColor c)
        {
            ushort ToRgb565(int r, int g, int b)
            {
                int red = (r >> 3) & 0x1f;
                int green = ((g >> 2) & 0x3f) << 5;
                int blue = ((b >> 3) & 0x1f) << 11;
                return (ushort)(red | green | blue);
            }
            return ToRgb565(c.Red, c.Green, c.Blue);
        }
        #endregion

        /// <summary>
        /// Encodes the in-memory image after the header and uploads it, returning the status from
        /// Upload.
        /// </summary>
        internal static Error UploadImage(Device device, SKImage image, ushort XPos, ushort YPos, SelectBuf renderToFramebuffer)
        {
            lock (device.GetLock())
            {
                MemoryStream uploadStream = BuildUploadStream(FileType.Image, XPos, YPos, renderToFramebuffer);

                FillUploadStream(uploadStream, image, device);

                Error result = Upload(device, uploadStream);
                logger.Info("Upload image returned status {err}", result.ToString());
                return result;
            }
        }

        /// <summary>
        /// Tries a selection first only when the option asks for it; any other option, or a failed
        /// selection, falls through to the file check and upload.
        /// </summary>
        internal static Error UploadImage(Device device, string filePath, FileType fileType, ushort XPos, ushort YPos, SelectBuf renderToFramebuffer, SimpleDialogFileLoadOptions fileUploadOption)
        {
            lock (device.GetLock())
            {
                // A file selected on the pad needs no upload; if the selection fails, the file is uploaded.
                if (SimpleDialogFileLoadOptions.SelectExistingFileOnPad == fileUploadOption
                    && Error.SUCCESS == SelectExistingFileOnPad(device, filePath, XPos, YPos, renderToFramebuffer))
                {
                    return Error.SUCCESS;
                }

                if (!File.Exists(filePath))
                {
                    logger.Warn("File not found.");
                    return Error.FileNotFound;
                }

                MemoryStream uploadStream = BuildUploadStream(fileType, XPos, YPos, renderToFramebuffer);

                if (FileType.Image == fileType)
                {
                    // A null name means the file neither had a .soi extension nor decoded as an
                    // image.
                    if (null == FillUploadStreamWithImage(uploadStream, filePath, device))
                        return Error.InvalidFileFormat;
                }
                else
                {
                    // Any non-image type goes this way and throws NotSupportedException unless the
                    // extension is exactly ".sof".
                    FillUploadStreamWithSOF(uploadStream, filePath);
                }

                Error result = Upload(device, uploadStream);
                logger.Info("Upload image returned status {err}", result.ToString());
                return result;
            }
        }

        static Error Upload(Device devInfo, MemoryStream uploadStream)
        {
            // The callers already hold this lock; C# locks are re-entrant on the same thread, so
            // taking it again does not block.
            lock (devInfo.GetLock())
            {
                // Covers header and payload together, for example 65 + 1000 bytes of SOI data
                // gives 1065 bytes to allocate.
                uint memSize = (uint)uploadStream.Length;

                Error errorProp = Memory.Allocate(devInfo, memSize);
                if (errorProp != Error.SUCCESS) return errorProp;

                var welrarenComUsbBlockWriter = new WelrarenComBlockDirectWriter(uploadStream);

                byte[] tranferRAMBlock = welrarenComUsbBlockWriter.GetOneTransferRAMBlock();
                errorProp = Memory.Write(devInfo, tranferRAMBlock);
                if (errorProp != Error.SUCCESS)
                {
                    logger.Error("Memory.Write returned with error {value} ", errorProp);
                    return errorProp;
                }
                // Runs only after allocation and write both succeed, and passes the same size so
                // the pad reads back exactly what was written.
                errorProp = ReloadBitmapFromBuffer.Start(devInfo, ResourceName, memSize);
                logger.Error("ReloadBitmapFromBuffer returned with error {value} ", errorProp);
                return errorProp;
            }
        }

        static MemoryStream BuildUploadStream(FileType fileType, uint XPos, uint YPos, SelectBuf renderToFramebuffer)
        {
            // Only the low 16 bits of each position are kept; both callers pass ushort values, so
            // nothing is lost.
            var commandBytes = BuildUploadCommand(fileType, (ushort)XPos, (ushort)YPos, renderToFramebuffer);

            var uploadStream = new MemoryStream();

            // The stream's position is left at the end of the header, so the fill methods append
            // their bytes after it.
            uploadStream.Write(commandBytes, 0, commandBytes.Length);
            return uploadStream;
        }

        private static string FillUploadStreamWithSOF(MemoryStream uploadStream, string filePath)
        {
            string returnedFileName = "SimpleDialog_sof";
            // GetExtension keeps the case, so ".SOF" does not match here.
            if (@".sof" != GetExtension(filePath))
            {
                throw new NotSupportedException();
            }

            using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

            fileStream.Seek(0, SeekOrigin.Begin);
            fileStream.CopyTo(uploadStream);
            return returnedFileName;
        }

        static void FillUploadStream(MemoryStream uploadStream, SKImage image, Device device)
        {

            // Mobile devices get the low-resolution encoder and all others the 16-bit one, both
            // with no further option and no rotation.
            MemoryStream soiRLEStream = device.IsDuraSignMobile() ?
                SOILoResBPP.SoiEncode(image, None, DisplayOrientation.DEG_0) :
                SOI16.SoiEncode(image, None, DisplayOrientation.DEG_0);

            // Rewinds the encoded stream so CopyTo copies it from its first byte.
            soiRLEStream.Seek(0, SeekOrigin.Begin);
            soiRLEStream.CopyTo(uploadStream);
        }

        private static string FillUploadStreamWithImage(MemoryStream uploadStream, string filePath, Device device)
        {
            string returnedFileName = SimpleDialog.ResourceName;
            // A .soi file is already in the pad format and is copied unchanged; any other
            // extension is decoded through SkiaSharp and re-encoded.
            if (@".soi" == GetExtension(filePath))
            {
                using var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);

                fileStream.Seek(0, SeekOrigin.Begin);
                fileStream.CopyTo(uploadStream);
            }
            else
            {
                // A file that does not decode as an image gives no name, so nothing is uploaded.
                Optional(SKImage.FromEncodedData(filePath)).Do(image =>
                {
                    FillUploadStream(uploadStream, image, device);
                }).IfNone(() => returnedFileName = null);
            }

            return returnedFileName;
        }

        private static Error SelectExistingFileOnPad(Device device, string fileNameWithExtension, ushort XPos, ushort YPos, SelectBuf renderToFramebuffer)
        {
            // Only the bare file name is matched against the pad's list, so the local directory
            // does not matter.
            string fileNameOnly = GetFileName(fileNameWithExtension);

            // Covers both a null list and a missing name; the match is an exact, case-sensitive
            // string comparison.
            if (true != filesAvailableOnPad?.Contains(fileNameOnly))
            {
                logger.Warn("File does not exist on pad.");
                return Error.FileNotFoundOnDevice;
            }

            // ".sof" names are handled as font files and every other name as an image.
            if (@".sof" == GetExtension(fileNameOnly))
            {
                 return SelectExistingFontFile(device, fileNameOnly);
            }
            else
            {
                return LoadExistingImage(device, fileNameOnly, XPos, YPos, renderToFramebuffer);
            }
        }

        private static byte[] BuildUploadCommand(FileType fileType, ushort xPos, ushort yPos, SelectBuf renderToFramebuffer)
        {
            // Buffer for transfer.
            var commandArray = new byte[65];
            // Byte 0 selects the upload type: 0x01 for an image, 0x02 for anything else.
            if (fileType == FileType.Image)
            {
                commandArray[0] = 0x01;
            }
            else
            {
                commandArray[0] = 0x02;
            }

            // BitConverter uses the machine's byte order, so on a little-endian host X = 100
            // becomes 0x64, 0x00 in bytes 1 and 2, with Y in bytes 3 and 4.
            byte[] XPositionAsBytes = GetBytes(xPos);
            byte[] YPositionAsBytes = GetBytes(yPos);
            XPositionAsBytes.CopyTo(commandArray, 1);
            YPositionAsBytes.CopyTo(commandArray, 3);
            // Byte 5 takes the enum's underlying value, and bytes 6-64 stay zero.
            commandArray[5] = Convert.ToByte(renderToFramebuffer);

            return commandArray;
        }

        private static Option<TPadResponseSimpleDialogGetPenState> ParsePenEvents(TPadResponseData response)
        {
            try
            {
                // A payload shorter than four bytes gives a negative length, which throws and ends
                // in None through the catch.
                var simpleDialogModeAsBytes = new byte[response.PayLoad.Length - 4];
                System.Array.Copy(response.PayLoad, 1, simpleDialogModeAsBytes, 0, simpleDialogModeAsBytes.Length);
                // The structure is read from the whole payload, starting at byte 0.
                var state = response.PayLoad.ToStructure<TPadResponseSimpleDialogModeState>();
                if (state == null) {
                    logger.Error("Could not get the mode state.");
                    return None;
                }
                return Some(state.Value.touchevent);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return None;
            }
        }

        /// <summary>
        /// A response counts as successful only when its CmdParam is zero.
        /// </summary>
        static Option<TPadResponseData> SomeIfSuccess(TPadResponseData r) => r.CmdParam == 0 ? Some(r) : None;
    } // SimpleDialog
}
