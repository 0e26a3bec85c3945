using Sig.DeviceAPI;
using Sig.DeviceCom;
using System;

namespace Sig.Driver.Pad
{
    /// <summary>
    ///     Reloads the bitmap from the content of RAM.
    /// </summary>
    internal static class ReloadBitmapFromBuffer
    {
        static private NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Resource names are cut to this many ASCII characters by ToAsciiMax20 below.
        /// </summary>
        private const int MAX_ALLOWED_CMD_STRING_LENGTH = 20;

        /// <summary>
        ///     Starts an operation to reload the current bitmap content of the LCD screen from the memory content. 
        ///     This command should only be executed, after the new bitmap content is written to the memory.
        /// </summary>
        /// <remarks>
        ///     Reload bitmap operation is available since SigSigma V2.30 and is supported with the following HID 
        ///     and other sub system with version numbers stated below, For the downwards compatibility with these 
        ///     systems the new parameter 'TileNo' is added:
        ///         HID (225/256): V1.0
        ///         RASTERCTRL V3/LCDBACK_2 (40/57): V0.50; V0.53 Display refresh during Reload Bitmap changed !!!
        ///         EPD controller (40/255/256): V0.86,
        ///         EPD driver: V0.95
        ///     
        ///     Sigma does not support 8+2 file system yet, so this will not be performed, until all external code,   
        ///     etc. has been changed to use 8+3 file names.
        /// </remarks>
        /// <param name="deviceHandle">Prepared device handle</param>
        /// <param name="ResourceName">
        ///     ReloadFromBuffer command allows the host to copy the bitmap to the Transfer-RAM. 
        ///     Specify the filename that should be associated with this data. The filename is specified with 
        ///     a format of “FileName.bmp”. (There is no file system for this.)
        /// </param>
        /// <param name="memSize">Command size</param>
        internal static Error Start(uint deviceHandle, string ResourceName, uint memSize)
        {
            // Tile, page and max tile are all zero, so the call suits firmware that has no tiling
            // parameters.
            return Start(deviceHandle, ResourceName, memSize, 0, 0, 0);
        }

        /// <summary>
        ///     Starts an operation to reload a bitmap from a buffer. Starts an operation to reload the current 
        ///     bitmap content of the LCD screen from the memory content. 
        ///     This command should only be executed, after the new bitmap content is written to the memory.
        /// </summary>
        /// <remarks>
        ///     Reload bitmap operation is available since SigSigma V2.30 and is supported with the following HID 
        ///     and other sub system with version numbers stated below, For the downwards compatibility with these 
        ///     systems the new parameter 'TileNo' is added:
        ///     
        ///     
        ///         HID (225/256): V1.0
        ///         RASTERCTRL V3/LCDBACK_2 (40/57): V0.50; V0.53 Display refresh during Reload Bitmap changed !!!
        ///         EPD controller (40/255/256): V0.86,
        ///         EPD driver: V0.95
        ///     
        ///     Sigma does not support 8+2 file system yet, so this will not be performed, until all external code,   
        ///     etc. has been changed to use 8+3 file names.
        /// </remarks>
        /// <param name="deviceHandle">Prepared device handle</param>
        /// <param name="ResourceName">
        ///     ReloadFromBuffer command will copy the bitmap to the Transfer-RAM. Specify the filename that should be 
        ///     associated with this data. The filename is specified with a format of “FileName.bmp”. 
        ///     (There is no file system for this.)
        /// </param>
        /// <param name="memSize">Command size</param>
        /// <param name="TileNo">Unique tile number.</param>
        /// <param name="PageNo">Unique page number.</param>
        /// <param name="MaxTileNo">
        ///     Reload Bitmap command allows this command to accept an additional MaxTileNo parameter.
        /// </param>
        internal static Error Start(uint deviceHandle, string ResourceName, uint memSize, ushort TileNo, ushort PageNo, ushort MaxTileNo)
        {
            // The pad copies memSize bytes, starting at offset 0 of the transfer RAM, into the
            // named resource. The data has to be written to memory before this runs.
            var cmd = new TPadCommandReloadFromBuffer
            {
                Command = 100,  // Reload from Buffer   
                Offset = 0,
                MemSize = memSize,

                ResourceName = ResourceName.ToAsciiMax20(),

                UseRam = 1,

                // Is supported with the following HID and other sub system 
                // with version numbers stated below, For the downwards 
                // compatibility with these systems the new parameter 'TileNo';
                // 'HID (225/256): V1.0, RASTERCTRL V3/LCDBACK_2 (40/57): V0.50, 
                // V0.53 Display refresh during Reload Bitmap changed !!!
                // EPD controller (40/255/256): V0.86, EPD driver: V0.95'
                cmdParam1 = TileNo,
                cmdParam2 = PageNo,
                cmdParam3 = MaxTileNo
            };
            logger.Debug($"==> 2. Move from transfer ram  dataLength={cmd}");

            // Send and wait run in one lock, so the response read here belongs to this command.
            lock (State.ComLock)
            {
                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(deviceHandle, HidEndpointID.Default, cmd);
                // A null response means no reply or a failed send; it is reported as
                // GENERAL_FAILURE because the pad gave no status.
                if (response == null)
                {
                    logger.Error("Failed to reload the bitmap from the buffer.");
                    return Error.GENERAL_FAILURE;
                }
                // A non-success code from the pad is logged and passed back to the caller
                // unchanged.
                var error =  (Error)response.Value.CmdParam;

                if (error != Error.SUCCESS)
                {
                    logger.Error("Error reloading bitmap from buffer: {error}", new { error, response });
                }
                return error;
            }
        }
    }
}
