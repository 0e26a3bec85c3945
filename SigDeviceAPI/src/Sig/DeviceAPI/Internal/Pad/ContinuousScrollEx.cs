using System;
using System.Diagnostics;
using System.IO;
using Sig.DeviceCom;
using NLog;
using SkiaSharp;
using LanguageExt;
using Sig.DeviceAPI.Internal.RLE;
using static LanguageExt.Prelude;
using static Sig.DeviceCom.DeviceEx;

namespace Sig.DeviceAPI.Internal.Pad;

internal class ContinuousScrollParameters {
	/// <summary>
	/// Tile width of the tiles to be uploaded.
	/// </summary>
	internal int TileWidth;
	/// <summary>
	/// Tile height of the tiles to be uploaded.
	/// </summary>
	internal const int TileHeight = 702;
	/// <summary>
	/// The tile number from which to start navigation.
	/// </summary>
	internal int StartTileNumber;
	/// <summary>
	/// Offset in pixels to start outside the starting tile. Below the top of the tile number of tiles times the TileHeight.
	/// </summary>
	internal int StartTileOffset;
	/// <summary>
	/// Number of pages of tiles from which the tiles are to be loaded. (As yet undefined.)
	/// </summary>
	internal int NumberOfPages;
	/// <summary>
	/// Total number of tiles to be uploaded.
	/// </summary>
	internal int NumberOfTiles;
	/// <summary>
	/// Text to write on buttons from the device.
	/// </summary>
	string buttonText = "Sign";
	internal string ButtonText {
		get => this.buttonText;
		set {
			// Assigning the same text again returns early and leaves the field unchanged.
			if (value.Equals(this.buttonText)) {
				return;
			}
			this.buttonText = value;
		}
	}
}

internal static partial class ContinuousScrollEx {

	static readonly Logger logger = LogManager.GetCurrentClassLogger();

	#region Continuous Scroll

	/// <summary>
	/// Switch to continuous scrolling mode to view the tiled document.
	/// The tile width must divide the width of the screen evenly,
	/// and height must equal that of the screen.
	/// </summary>
	/// <param name="device">device to connect</param>
	/// <param name="p">The continuous scroll parameters</param>
	/// <returns>Error code</returns>
	internal static Error StartContinuousScroll(this Device device, ContinuousScrollParameters p) => device.StartContinuousScroll(
		(ushort)p.TileWidth,
		(ushort)ContinuousScrollParameters.TileHeight,
		(ushort)p.StartTileNumber,
		(ushort)p.NumberOfPages,
		(ushort)p.StartTileOffset,
		(ushort)p.NumberOfTiles,
		p.ButtonText);
	
	/// <summary>
	/// Switch to continuous scrolling mode to view the tiled document.
	/// The tile width must divide the width of the screen evenly,
	/// and height must equal that of the screen.
	/// </summary>
	/// <param name="device">Device to connect.</param>
	/// <param name="tileWidth"></param>
	/// <param name="tileHeight"></param>
	/// <param name="startTileNumber"></param>
	/// <param name="numberOfPages"></param>
	/// <param name="startTileOffset"></param>
	/// <param name="numberOfTiles"></param>
	/// <param name="buttonText"></param>
	/// <returns>Error code</returns>
	internal static Error StartContinuousScroll(this Device device, ushort tileWidth, ushort tileHeight,
		ushort startTileNumber, ushort numberOfPages, ushort startTileOffset, ushort numberOfTiles, string buttonText) {
		Error err = Error.SUCCESS;
		logger.Debug("Inputs = {input}", new { tileWidth,  tileHeight, startTileNumber, numberOfPages, startTileOffset, numberOfTiles, buttonText });
		lock (device.GetLock()) {
			err = device.SetMode(tileWidth, tileHeight,
				startTileNumber, numberOfPages, startTileOffset, numberOfTiles, buttonText);
			// Memory is allocated only after the mode is set successfully.
			if (err != 0) return err;
			//To start of BW memory
			err = device.Allocate((uint)tileWidth * (uint)tileHeight);
			return err;
		}
	}

	#endregion

	#region Tiles Create, Write, and Reload the Cache
	/// <summary>
	/// Upload an image of the described characteristics to a black and white tile cache.
	/// </summary>
	/// <param name="devInfo">Device to connect to.</param>
	/// <param name="path">Filepath the image is stored at</param>
	/// <param name="ResourceName">Alias name for the image at this quality</param>
	/// <param name="TileNo">Location of this tile in the </param>
	/// <param name="PageNo">Which page this is missing</param>
	/// <param name="MaxTileNo">Highest TileNo we are loading at this quality</param>
	/// <returns></returns>
	internal static Error UploadTile(this Device devInfo, string path, string ResourceName, ushort TileNo, ushort PageNo, ushort MaxTileNo) {
		logger.Debug("Inputs = {input}", new {path, TileNo, PageNo, MaxTileNo});
		// An image that cannot be decoded becomes GENERAL_FAILURE.
		return Optional(SKImage.FromEncodedData(path))
		.Map(img => devInfo.UploadTile(img, ResourceName, TileNo, PageNo, MaxTileNo))
		.IfNone(Error.GENERAL_FAILURE);
	}
	
	
	internal static Error UploadTile(this Device devInfo, SKImage image, string ResourceName, ushort TileNo, ushort PageNo, ushort MaxTileNo) {
		//Load an image to RAM
		logger.Debug("Inputs: a bitmap and {input}",new {ResourceName,TileNo,PageNo,MaxTileNo});
		logger.Debug($"Bitmap size = {image.Info}");
		
		lock (devInfo.GetLock()) {
			// This check runs only after the lock was taken through devInfo, so a null device
			// would fail before reaching it.
			if (devInfo == null) {
				logger.Error("No device selected. EnumerateDevices, SetDevice.");
				return Error.DeviceNotConnected;
			}
			
			var encoded = SOI16.SoiEncode(image, None, DisplayOrientation.DEG_0);
			// The stream is rewound because the encoder leaves it positioned at its end.
			encoded.Seek(0, SeekOrigin.Begin);
			var totalSize = (uint)encoded.Length;
			
			var directBlock = new WelrarenComBlockDirectWriter(encoded);
			var directWriteBlocks = directBlock.GetOneTransferRAMBlock();
			
			//Write the OneTransferRAMBlock to BW memory
			var stopwatch = Stopwatch.StartNew();
			
			var err = devInfo.Write(directWriteBlocks);
			if (err != Error.SUCCESS) {
				return err;
			}
			LogThe.TransferSpeed(stopwatch, totalSize, ResourceName);
			// The uploaded buffer is registered under the resource name with its tile and page
			// placement, and only after a successful write.
			err = ReloadBitmapFromBuffer.Start(devInfo, ResourceName, (UInt32)encoded.Length, TileNo, PageNo, MaxTileNo);
			return err;
		}
	}
	#endregion

}
