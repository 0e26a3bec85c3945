/*
 * Drives the pad's continuous-scroll mode. Start switches the device into the mode with tile
 * geometry and button text, then allocates device memory sized to one tile. UploadTile run-length
 * encodes a bitmap, writes it to device RAM and hands it to ReloadBitmapFromBuffer with tile and
 * page numbers. SetTileNumber and GetStatus set and query the scroll position. Every device
 * exchange runs under the shared State.ComLock, and each operation returns DeviceNotConnected when
 * no device is selected in DeviceState.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using NLog;
using Sig.DeviceAPI.Internal.RLE;
using static Sig.CustomExtensions.ExtensionsForStructure;
using static Sig.CustomExtensions.StringEx;
using static Sig.DeviceAPI.State;
using static Sig.DeviceCom.HidSharpWrapper;
using static Sig.DeviceCom.WelrarenComBlockDirectWriter;
using static Sig.DeviceCom.TPadCommandChangeModeCSMode;
using static Sig.DeviceCom.TWelrarenComHIDCommander;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static class ContinuousScroll
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Read afresh on every access, so it reflects whichever device is currently selected in
        /// DeviceState.
        /// </summary>
        private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        private static object ComLock => State.ComLock;

        /// <summary>
        /// Tile height is fixed at 702 here instead of coming from the parameters. Every other
        /// field is narrowed to ushort.
        /// </summary>
        internal static Error Start(ContinuousScrollParameters p)
        {
            return Start(
                (ushort) p.TileWidth,
                (ushort) 702,
                (ushort) p.StartTileNumber,
                (ushort) p.NumberOfPages,
                (ushort) p.StartTileOffset,
                (ushort) p.NumberOfTiles,
                p.ButtonText);
        }

        internal static Error Start(
            ushort tileWidth,
            ushort tileHeight,
            ushort startTileNumber,
            ushort numberOfPages,
            ushort startTileOffset,
            ushort numberOfTiles,
            string buttonText)
        {
            var error = Error.SUCCESS;

            logger.Debug(
                "Inputs = {input}",
                new
                {
                    tileWidth,
                    tileHeight,
                    startTileNumber,
                    numberOfPages,
                    startTileOffset,
                    numberOfTiles,
                    buttonText
                }
            );

            // SetMode takes the same lock again, which is allowed because Monitor locks are
            // re-entrant. Holding the lock across both steps keeps other threads from reaching the
            // pad between the mode change and the allocation.
            lock (ComLock)
            {
                error = SetMode(tileWidth, tileHeight, startTileNumber, numberOfPages, startTileOffset,
                    numberOfTiles, buttonText);
                // A failed mode switch returns the device's error without allocating anything.
                if (Error.SUCCESS != error) return error;

                // The product is formed in uint, so it does not wrap as a ushort product would.
                // For example, width 400 and height 702 give 280800.
                error = Memory.Allocate((uint) tileWidth * (uint) tileHeight);

                return error;
            }
        }

        private static Error SetMode(
            ushort TileWidth,
            ushort TileHeight,
            ushort StartTileNo,
            ushort Totalnoofpages,
            ushort TileOffset,
            ushort TotalNoOfTiles,
            string ButtonString)
        {
            if (null == DevInfo)
            {
                logger.Error("No device selected. EnumerateDevices, SetDevice.");
                return Error.DeviceNotConnected;
            }

            // Command 0x01 with mode 0x0F requests the mode change. The button text is passed
            // through ToAsciiMax20 before packing.
            var cmd = new TPadCommandChangeModeCSMode
            {
                Command = 0x01,
                Mode = 0x0F, // CStoHT = 0x0F
                TileWidth = TileWidth,
                TileHeight = TileHeight,
                StartTileNo = StartTileNo,
                TotalNoOfpages = Totalnoofpages,
                TileOffset = TileOffset,
                TotalNoOfTiles = TotalNoOfTiles,
                ButtonString = ButtonString.ToAsciiMax20()
            };

            lock (ComLock)
            {
                var maybeResponse = SendAndWaitForModeChangeResponse(DevInfo.DeviceHandle, 0, cmd);
                // A missing response maps to GENERAL_FAILURE. Otherwise the device's own status
                // code in CmdParam becomes the result.
                if (null == maybeResponse) return Error.GENERAL_FAILURE;
                var error = (Error) maybeResponse.Value.CmdParam;

                if (Error.SUCCESS != error)
                    logger.Error("Could not switch to continuous scroll mode: {error}",
                        new {error, maybeResponse});

                return error;
            }
        }

        internal static Error UploadTile(string path, string ResourceName, ushort TileNo, ushort PageNo,
            ushort MaxTileNo)
        {
            logger.Debug(
                "Inputs = {input}",
                new
                {
                    path, TileNo, PageNo, MaxTileNo
                }
            );

            // The file is loaded into a Bitmap, which is disposed once the upload returns, whether
            // or not it succeeded.
            using (var bitmap = new Bitmap(path))
            {
                return UploadTile(bitmap, ResourceName, TileNo, PageNo, MaxTileNo);
            }
        }

        internal static Error UploadTile(Bitmap bitmap, string ResourceName, ushort TileNo, ushort PageNo,
            ushort MaxTileNo)
        {
            logger.Debug(
                "Inputs: a bitmap and {input}",
                new
                {
                    ResourceName, TileNo, PageNo, MaxTileNo
                }
            );
            logger.Debug($"Bitmap size = {bitmap.Size}");

            lock (ComLock)
            {
                if (null == DevInfo)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                // The bitmap is encoded at 0 degree orientation into a stream. That stream must be
                // rewound so the block writer reads it from the start.
                var rle = new BitmapRLEEncoding();

                var outputStream = rle.Encode(bitmap, DisplayOrientation.DEG_0);
                outputStream.Seek(0, SeekOrigin.Begin);

                // Encoded size, captured before the write. It is used both for the speed log and
                // as the length passed to the reload step.
                var numberOfBytesWritten = (uint) outputStream.Length;

                var blockWriter = new WelrarenComBlockDirectWriter(outputStream);
                var frame = blockWriter.GetOneTransferRAMBlock();

                var stopWatch = Stopwatch.StartNew();

                // If the RAM write fails, the method returns its error at once and the reload step
                // is skipped.
                var writeResult = Memory.Write(frame);
                if (Error.SUCCESS != writeResult) return writeResult;

                LogThe.TransferSpeed(stopWatch, numberOfBytesWritten, ResourceName);

                // Passes the handle, resource name, encoded length, tile number, page number and
                // maximum tile number to ReloadBitmapFromBuffer. Its status is the method's
                // result.
                var result = ReloadBitmapFromBuffer.Start(DevInfo.DeviceHandle, ResourceName,
                    (uint) outputStream.Length, TileNo, PageNo, MaxTileNo);

                return result;
            }
        }

        internal static Error SetTileNumber(
            ushort tileNumber,
            ushort offset,
            ushort numberOfTiles)
        {
            lock (ComLock)
            {
                if (null == DevInfo)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                // Command 0xDE with subcommand 0 carries the tile number, offset and total tile
                // count. A device-side error is logged together with all three inputs and then
                // returned.
                var cmd = new Sig.DeviceCom.ContinuousScroll.CSSetTile
                {
                    Command = 0xDE,
                    SubCommand = 0,
                    TileNo = tileNumber,
                    offset = offset,
                    TotalNoOfTiles = numberOfTiles
                };

                var maybeResponse = SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, cmd);
                if (null == maybeResponse) return Error.GENERAL_FAILURE;
                var error = (Error) maybeResponse.Value.CmdParam;

                if (Error.SUCCESS != error)
                    logger.Error(
                        "Failed setting the tile number: {error}",
                        new
                        {
                            error, tileNumber, offset, numberOfTiles, maybeResponse
                        }
                    );

                return error;
            }
        }

        internal static (Error, Sig.DeviceCom.ContinuousScroll.CSModeState?) GetStatus()
        {
            lock (ComLock)
            {
                if (null == DevInfo)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return (Error.DeviceNotConnected, null);
                }

                // Command 0x27 with parameter 0x0F queries the register. A response without a
                // payload counts as GENERAL_FAILURE because there is nothing to parse.
                var cmd = new TPadDefaultCommand
                {
                    Command = 0x27, // Query ContinuousScrollRegister
                    Parameter = 0x0F
                };

                var maybeResponse = SendAndWaitForCommandResponse(DevInfo.DeviceHandle, 0, cmd);
                if (null == maybeResponse || null == maybeResponse.Value.PayLoad) return (Error.GENERAL_FAILURE, null);
                var error = (Error) maybeResponse.Value.CmdParam;

                // A device error code is only logged here. The method still parses the payload and
                // reports SUCCESS whenever that parse yields a CSModeState.
                if (Error.SUCCESS != error)
                    logger.Error("Error getting continuous scroll mode status: {error}",
                        new {error, maybeResponse});

                var maybe = maybeResponse.Value.PayLoad.ToStructure<Sig.DeviceCom.ContinuousScroll.CSModeState>();
                if (null == maybe) return (Error.GENERAL_FAILURE, null);

                return (Error.SUCCESS, maybe);
            }
        }
    }
}
