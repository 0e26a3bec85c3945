/*
 * Drives the pad's continuous scroll mode. Start switches the device into the mode with the tile
 * geometry and button text, then allocates device memory sized for one tile. UploadTile
 * RLE-encodes a bitmap, writes it into device RAM and asks the device to reload it as a named
 * tile, while SetTileNumber moves to a tile and GetStatus reads the mode state back. Each of these
 * takes the shared State.ComLock and reports DeviceNotConnected when no device is selected.
 * UploadTile writes with Memory.Write and does not allocate, so it depends on an earlier
 * allocation such as the one in Start.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using NLog;
using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using Sig.DeviceCom.ContinuousScroll;
using Sig.Driver.Helper;
using Sig.Driver.RLE;
using Sig.WelrarenComFuncClasses;
using static Sig.DeviceAPI.Error;
using static Sig.DeviceCom.TPadCommand;

namespace Sig.Driver.Pad
{
    /// <summary>
    /// Holds the continuous scroll settings that Start(ContinuousScrollParameters) passes to the
    /// device. The tile height is fixed at 702 for every instance.
    /// </summary>
    internal class ContinuousScrollParameters
    {
        internal int TileWidth;
        internal const int TileHeight = 702;
        internal int StartTileNumber;

        internal int StartTileOffset;
        internal int NumberOfPages;
        internal int NumberOfTiles;
        private string buttonText = "Sign";
        internal string ButtonText
        {
            get
            {
                return buttonText;
            }

            set
            {
                // Text equal to the current value leaves the field unchanged. A null value throws
                // NullReferenceException from the Equals call.
                if (value.Equals(buttonText)) return;
                buttonText = value;
            }
        }
    }

    internal static class ContinuousScroll
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static USBDeviceInfo DevInfo { get { return DeviceState.USBDeviceInfo; } }
        private static object ComLock { get { return State.ComLock; } }

        /// <summary>
        /// Each int is cast to ushort, so values must lie in 0–65535 to reach the device unchanged.
        /// </summary>
        internal static Error Start(ContinuousScrollParameters p)
        {
            return Start((ushort) p.TileWidth, (ushort) ContinuousScrollParameters.TileHeight, (ushort) p.StartTileNumber, (ushort) p.NumberOfPages, (ushort) p.StartTileOffset, (ushort) p.NumberOfTiles, p.ButtonText);
        }
        internal static Error Start(ushort tileWidth, ushort tileHeight, ushort startTileNumber,
            ushort numberOfPages, ushort startTileOffset, ushort numberOfTiles, string buttonText)
        {
            Error err = SUCCESS;
            logger.Debug("Inputs = {input}", new
            {
                tileWidth,
                tileHeight,
                startTileNumber,
                numberOfPages,
                startTileOffset,
                numberOfTiles,
                buttonText,
            });

            // SetMode locks ComLock again. The Monitor lock is reentrant, so the nested lock on
            // the same thread does not block.
            lock (ComLock)
            {
                err = SetMode(tileWidth, tileHeight, startTileNumber, numberOfPages, startTileOffset, numberOfTiles, buttonText);
                if (err != SUCCESS)
                {
                    return err;
                }

                // The product is computed as uint, so it cannot wrap at 65535: a 640-pixel tile
                // needs 640 × 702 = 449280. Allocation happens only after a successful mode
                // switch.
                err = Memory.Allocate((uint)tileWidth * tileHeight);

                return err;
            }
        }

        /// <summary>
        /// Builds the ChangeMode request for ContinuousScroll mode and returns the device's status
        /// code from CmdParam. A missing response becomes GENERAL_FAILURE.
        /// </summary>
        private static Error SetMode(ushort TileWidth, ushort TileHeight, ushort StartTileNo,
            ushort Totalnoofpages, ushort TileOffset, ushort TotalNoOfTiles, string ButtonString)
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. EnumerateDevices, SetDevice.");
                return Error.DeviceNotConnected;
            }

            TPadCommandChangeModeCSMode modeChange = default;
            modeChange.Command = (byte)TPadCommand.ChangeMode;
            modeChange.Mode = (byte)PadMode.ContinuousScroll;
            modeChange.TileWidth = TileWidth;
            modeChange.TileHeight = TileHeight;
            modeChange.StartTileNo = StartTileNo;
            modeChange.TotalNoOfpages = Totalnoofpages;
            modeChange.TileOffset = TileOffset;
            modeChange.TotalNoOfTiles = TotalNoOfTiles;
            // The button text goes through ToAsciiMax20 before it is placed in the fixed request
            // layout.
            modeChange.ButtonString = ButtonString.ToAsciiMax20();

            lock (ComLock)
            {
                var resp = TWelrarenComHIDCommander.SendAndWaitForModeChangeResponse(DevInfo.DeviceHandle, modeChange);

                if (resp == null)
                    return Error.GENERAL_FAILURE;

                Error err = (Error) resp.Value.CmdParam;
                if (err != SUCCESS)
                {
                    logger.Error("Could not switch to continuous scroll mode: {error}", new {error = err, response = resp});
                }

                return err;
            }
        }

        /// <summary>
        /// Opens the image file and disposes the bitmap once the upload returns.
        /// </summary>
        internal static Error UploadTile(string path, string ResourceName, ushort TileNo, ushort PageNo, ushort MaxTileNo)
        {
            logger.Debug("Inputs = {input}", new { path, TileNo, PageNo, MaxTileNo });
            using (var bitmap = new Bitmap(path))
            {
                return UploadTile(bitmap, ResourceName, TileNo, PageNo, MaxTileNo);
            }
        }

        /// <summary>
        /// Encodes at DEG_0 with no rotation and writes one transfer block into device RAM. It then
        /// asks the device to reload that data from the buffer under ResourceName, with the tile,
        /// page and highest tile numbers.
        /// </summary>
        internal static Error UploadTile(Bitmap bitmap, string ResourceName, ushort TileNo, ushort PageNo, ushort MaxTileNo)
        {
            logger.Debug("Inputs: a bitmap and {input}", new { ResourceName, TileNo, PageNo, MaxTileNo });
            logger.Debug($"Bitmap size = {bitmap.Size}");
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                MemoryStream encodedFileStream = new BitmapRLEEncoding().Encode(bitmap, DisplayOrientation.DEG_0);
                // Rewound so that the block writer reads the encoded stream from its first byte.
                encodedFileStream.Seek(0, SeekOrigin.Begin);
                uint length = (uint)encodedFileStream.Length;

                var transferBlocksProvider = new WelrarenComBlockDirectWriter(encodedFileStream);
                byte[] dataBlock = transferBlocksProvider.GetOneTransferRAMBlock();
                Stopwatch sw = Stopwatch.StartNew();
                Error err = Memory.Write(dataBlock);
                if (err != SUCCESS)
                {
                    return err;
                }
                // The timing covers only the RAM write, not the encoding or the reload.
                LogThe.TransferSpeed(sw, length, ResourceName);

                err = ReloadBitmapFromBuffer.Start(DevInfo.DeviceHandle, ResourceName, (uint) encodedFileStream.Length, TileNo, PageNo, MaxTileNo);

                return err;
            }
        }
        /// <summary>
        /// Sends the ContinuousScroll command with subcommand 0 to select tileNumber at the given
        /// offset among numberOfTiles. A rejected request is logged with all three values, and its
        /// code is returned.
        /// </summary>
        internal static Error SetTileNumber(ushort tileNumber, ushort offset, ushort numberOfTiles)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }
                CSSetTile tile = default;
                tile.Command = (byte)TPadCommand.ContinuousScroll ;
                tile.SubCommand = 0;
                tile.TileNo = tileNumber;
                tile.offset = offset;
                tile.TotalNoOfTiles = numberOfTiles;

                var resp = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, tile);
                if (resp == null)
                    return Error.GENERAL_FAILURE;

                Error err = (Error) resp.Value.CmdParam;
                if (err != SUCCESS)
                {
                    logger.Error("Failed setting the tile number: {error}", new { error = err,
                        TileNumber = tileNumber,
                        Offset = offset,
                        NumberOfTiles = numberOfTiles,
                        response = resp,
                    });
                }

                return err;
            }
        }

        /// <summary>
        /// Returns the device's continuous scroll mode state. A missing response or payload gives
        /// (GENERAL_FAILURE, null). A device error code is only logged: the returned error is
        /// SUCCESS whenever the payload converts to CSModeState, and GENERAL_FAILURE when it does
        /// not.
        /// </summary>
        internal static (Error err, CSModeState? response) GetStatus()
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return (Error.DeviceNotConnected, null);
                }
                var modeChange = new TPadDefaultCommand
                {
                    Command = (byte) TPadCommand.GetModeState,
                    Parameter = (byte) PadMode.ContinuousScroll,
                };

                var resp = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, modeChange);
                if (resp is null || resp?.PayLoad is null)
                    return (GENERAL_FAILURE, null);

                Error err = (Error) resp.Value.CmdParam;
                if (err != SUCCESS)
                {
                    logger.Error("Error getting continuous scroll mode status: {error}", new { error = err, response = resp });
                }

                var status = ExtensionsForStructure.ToStructure<CSModeState>(resp.Value.PayLoad);
                return status.HasValue == false 
                    ? (GENERAL_FAILURE, null) 
                    : (SUCCESS, status.Value);
            }
        }
    }
}
