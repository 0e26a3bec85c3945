/*
 * Wraps the pad's file commands (free space, open, close, rename, delete, upload, download and
 * directory listing) as calls that build a command struct, send it through
 * TWelrarenComHIDCommander on the selected device handle and read the reply's CmdParam as an
 * Error. Device access is serialized on the shared State.ComLock. The device is read from
 * DeviceState on every call, so a missing device gives DeviceNotConnected rather than an
 * exception. Transfers keep a fixed order: open the file for reading or writing, move the data
 * with WelrarenComFileHandler, then call Close in a finally block. The HourGlass variants switch
 * to configuration mode with background before the operation and back to the customer logo after
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LanguageExt;
using NLog;
using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.Driver.Pad
{
    internal static class FileSystem
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The same lock is shared with the other Pad classes, so file commands, mode switches and
        /// memory calls never interleave on the device. A C# lock is re-entrant, so these methods
        /// can call each other while holding it.
        /// </summary>
        private static object ComLock => State.ComLock;

        /// <summary>
        /// This is read on every access, so each method sees the device selected at that moment; it
        /// is null when no device is selected.
        /// </summary>
        private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// Returns the free file space together with the device status. The mode is read first, and
        /// the pad is switched to configuration mode only when it is not already there. When the
        /// reply carries an error, the count is still returned beside it, so callers must check the
        /// Error before using the number.
        /// </summary>
        internal static (Error, int) QueryFree()
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. " + State.NO_DEVICE);
                    return (Error.DeviceNotConnected, 0);
                }
                // GetMode takes ComLock again, which does not block because the lock is re-entrant
                // on the same thread.
                var(error, mode) = ModeState.GetMode();
                if (error != Error.SUCCESS || !mode.HasValue)
                {
                    logger.Error("Could not query the mode state.");
                    return (error, 0);
                }
                if (PadMode.Configuration != mode.Value)
                {
                    error = ModeSwitch.ToConfigurationWithBackground();
                }
                // This check covers both the switch result and the SUCCESS carried over from
                // GetMode when no switch was needed.
                if (error != Error.SUCCESS)
                {
                    return (error, 0);
                }

                var freespaceOpt = TWelrarenComHIDCommander.GetFreeFileSpace(DevInfo.DeviceHandle);
                if (!freespaceOpt.HasValue)
                {
                    logger.Error("Failed to  query the free space.");
                    return (Error.GENERAL_FAILURE, 0);
                }
                // The reply's CmdParam holds the device status code, which is read as an Error.
                error = (Error)freespaceOpt.Value.CmdParam;
                if(error != Error.SUCCESS)
                {
                    logger.Error("Could not query for free file space, {error}", new { error, freespaceOpt });
                }
                var free = freespaceOpt.Value.FreeSpace;
                return (error, free);
            }
        }

        internal static Error OpenForReading(string fileName) => Access(fileName, AcessFor.Reading);

        internal static Error OpenForWriting(string fileName) => Access(fileName, AcessFor.Writing);
        /// <summary>
        /// The access-mode byte sent to the device is the ASCII letter 'w' or 'r'.
        /// </summary>
        private enum AcessFor : byte { Writing = (byte)'w', Reading = (byte)'r' }

        /// <summary>
        /// Sends one open command and returns the device status; the name is cut by ToAsciiMax20,
        /// and a missing reply gives GENERAL_FAILURE. Close takes no name, and in this class it is
        /// sent after each transfer that opened a file.
        /// </summary>
        private static Error Access(this string fileName, AcessFor accessMode)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. " + State.NO_DEVICE);
                    return Error.DeviceNotConnected;
                }
                TPadCommandFileOpen fileOpen = new TPadCommandFileOpen() {
                    Command = (byte)TPadCommands.PAD_CMD_FS_OPENFILE,
                    ResourceName = fileName.ToAsciiMax20(),
                    AccessMode = (byte)accessMode };

                var openFileResponse = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, fileOpen);
                if (!openFileResponse.HasValue)
                {
                    return Error.GENERAL_FAILURE;
                }
                var err = (Error)openFileResponse.Value.CmdParam;
                if (err != Error.SUCCESS)
                {
                    logger.Error("Accessing the file failed: {error}", new { err, openFileResponse, fileOpen.ResourceName, accessMode });
                }
                return err;
            }
        }

        internal static Error Close()
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. " + State.NO_DEVICE);
                    return Error.DeviceNotConnected;
                }
                // Parameter 0 is sent because the close command names no file.
                TPadDefaultCommand closeFile = new TPadDefaultCommand() { Command = (byte)TPadCommands.PAD_CMD_FS_CLOSEFILE, Parameter = 0 };
                var closeFileResponse = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, closeFile);
                if (!closeFileResponse.HasValue)
                {
                    return Error.GENERAL_FAILURE;
                }
                var err = (Error)closeFileResponse.Value.CmdParam;
                if (err != Error.SUCCESS)
                {
                    logger.Error("Could not close file, error = {error}", err);
                }
                return err;
            }
        }

        /// <summary>
        /// Copies the file by downloading it, uploading the bytes under the new name, and deleting
        /// the source only when the upload succeeded. A failed download returns its own error
        /// through identity. A failed upload returns GENERAL_FAILURE and leaves the source in
        /// place. Otherwise the result of Delete is returned.
        /// </summary>
        internal static Error Rename(string sourceName, string destName) =>
            ConfigMode.RunInConfigMode(() => {
                var loaded = Download(sourceName);
                return loaded.Match(
                    file => Upload(destName, file) == Error.SUCCESS ? Delete(sourceName) : Error.GENERAL_FAILURE,
                    identity);
            });

        /// <summary>
        /// Sends a single rename command with both names cut by ToAsciiMax20 and returns the device
        /// status.
        /// </summary>
        internal static Error BrokenRename(string sourceName, string destName)
            => ConfigMode.RunInConfigMode(() =>
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. " + State.NO_DEVICE);
                    return Error.DeviceNotConnected;
                }
                TPadCommandFileRename fileRenameCommand = new TPadCommandFileRename()
                {
                    Command = (byte)TPadCommands.PAD_CMD_FS_RENAMEFILE,
                    ResourceName = sourceName.ToAsciiMax20(),
                    NewResourceName = destName.ToAsciiMax20()
                };
                var fileRenameResponse = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, fileRenameCommand);
                if(!fileRenameResponse.HasValue)
                {
                    return Error.GENERAL_FAILURE;
                }
                var err = (Error)fileRenameResponse.Value.CmdParam;
                if (err != Error.SUCCESS)
                {
                    logger.Error("Could not rename file, {error}", new { fileRenameCommand.ResourceName, fileRenameCommand.NewResourceName, err });
                }
                return err;
            });

        /// <summary>
        /// Holds the lock across all three steps, so no other command runs between the switch, the
        /// delete and the switch back. Any failure returns at once and leaves the pad in
        /// configuration mode.
        /// </summary>
        internal static Error DeleteWithHourGlass(string fileName)
        {
            lock (ComLock)
            {
                Error err1 = ModeSwitch.ToConfigurationWithBackground();
                if (err1 != Error.SUCCESS)
                {
                    return err1;
                }
                err1 = Delete(fileName);
                if (err1 != Error.SUCCESS)
                {
                    return err1;
                }
                err1 = ModeSwitch.ToCustomerLogo();
                return err1;
            }
        }
        internal static Error Delete(string fileName)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. " + State.NO_DEVICE);
                    return Error.DeviceNotConnected;
                }
                TPadCommandFileDelete deleteFileCmd = new TPadCommandFileDelete()
                {
                    Command = (byte)TPadCommands.PAD_CMD_FS_DELETEFILE,
                    ResourceName = fileName.ToAsciiMax20()
                };
                var deleteFileResponse = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, deleteFileCmd);

                if (!deleteFileResponse.HasValue)
                {
                    return Error.GENERAL_FAILURE;
                }

                var err = (Error)deleteFileResponse.Value.CmdParam;
                if (err != Error.SUCCESS)
                {
                    logger.Error("Error deleting a file: {error}", new { err, deleteFileResponse, deleteFileCmd.ResourceName });
                }
                return err;
            }
        }

        /// <summary>
        /// The array is wrapped in a MemoryStream, and the Stream overload does the work.
        /// </summary>
        internal static Error UploadWithHourGlass(string destName, byte[] source)
            => UploadWithHourGlass(destName, new MemoryStream(source));
        /// <summary>
        /// Runs the same three steps as DeleteWithHourGlass, but this method takes no lock across
        /// them. On failure it returns early, so the pad is not switched back to the customer logo.
        /// </summary>
        internal static Error UploadWithHourGlass(string destName, Stream source)
        {
            Error err1 = ModeSwitch.ToConfigurationWithBackground();
            if (err1 != Error.SUCCESS)
            {
                return err1;
            }
            err1 = Upload(destName, source);
            if (err1 != Error.SUCCESS)
            {
                return err1;
            }
            err1 = ModeSwitch.ToCustomerLogo();
            return err1;
        }

        internal static Error Upload(string destName, byte[] source) => Upload(destName, new MemoryStream(source));

        /// <summary>
        /// Buffers the whole source in memory, opens the destination for writing, and hands the
        /// buffer to WelrarenComFileHandler.UploadChunkWise, whose numeric result is read as an
        /// Error. Any exception is logged and reported as TransferFailed.
        /// </summary>
        internal static Error Upload(string destName, Stream source) => ConfigMode.RunInConfigMode(() =>
        {
            try
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. " + State.NO_DEVICE);
                    return Error.DeviceNotConnected;
                }
                using MemoryStream transferStream = new MemoryStream();
                // The copy starts at the source's current position and reads it fully before the
                // file is opened. The Seek rewinds the buffer so the chunked upload reads from its
                // start.
                source.CopyTo(transferStream);
                transferStream.Seek(0, SeekOrigin.Begin);

                var err = OpenForWriting(destName);
                if (err != Error.SUCCESS)
                {
                    return err;
                }
                var handler = new WelrarenComFileHandler(DevInfo.DeviceHandle, DevInfo.EndPointMask);
                err = (Error)handler.UploadChunkWise(transferStream);
                return err;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return Error.TransferFailed;
            }
            finally
            {
                // This runs on every exit, including a failed open or a missing device. Its own
                // result is discarded, so it never replaces the error being returned.
                Close();
            }
        });

        /// <summary>
        /// Returns either an Error on the left or the file bytes on the right. Each return of an
        /// Error or a byte[] converts implicitly to the matching side.
        /// </summary>
        internal static Either<Error, byte[]> Download(string sourceName) =>
        ConfigMode.RunInConfigMode<byte[]>(() =>
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. " + State.NO_DEVICE);
                return Error.DeviceNotConnected;
            }
            try
            {
                // TakeAsciiMax20 shortens the name, and the shortened name is used for both the
                // open and DownloadFile.
                var file = sourceName.TakeAsciiMax20();
                var result = FileSystem.OpenForReading(file);
                if (result != Error.SUCCESS)
                {
                    logger.Error("Failed to open the file for reading.");
                    return result;
                }
                var handler = new WelrarenComFileHandler(DevInfo.DeviceHandle, DevInfo.EndPointMask);
                var downloaded = handler.DownloadFile(file);
                // A null from DownloadFile is the only failure signal the handler gives here.
                if (downloaded == null)
                {
                    logger.Error("Failed to download the file.");
                    return Error.GENERAL_FAILURE;
                }
                return downloaded;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return Error.TransferFailed;
            }
            finally
            {
                Close();
            }
        });

        /// <summary>
        /// Returns an empty list both when no device is selected and when the switch to
        /// configuration mode fails. An empty result alone does not tell an empty directory from a
        /// failure.
        /// </summary>
        internal static List<FileItem> GetList() => ConfigMode.RunInConfigMode(() =>
        {
            if (DevInfo == null || ModeSwitch.ToConfigurationWithBackground() != Error.SUCCESS)
            {
                logger.Error("No or unsuitable device selected. " + State.NO_DEVICE);
                return new List<FileItem>();
            }
            var handler = new WelrarenComFileHandler(DevInfo.DeviceHandle, DevInfo.EndPointMask);
            return handler.DirectoryList();
        });
    }
}
