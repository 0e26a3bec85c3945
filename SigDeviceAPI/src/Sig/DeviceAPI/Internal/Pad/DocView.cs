using System;
using System.Diagnostics;
using System.IO;
using SkiaSharp;
using Sig.DeviceCom;
using NLog;
using Sig.DeviceAPI.Internal.Helper;
using Sig.DeviceAPI.Internal.RLE;
using LanguageExt;
using static LanguageExt.Prelude;
using static Sig.DeviceCom.DeviceEx;

namespace Sig.DeviceAPI.Internal.Pad;

internal static class DocView {
	static readonly Logger logger = LogManager.GetCurrentClassLogger();

	#region Constants
	private const int Ki = 1024;

	private const string Bmp_PdfPage = "Bmp_PdfPage";
	#endregion
	#region Local functions

	private static void SwitchMode(this Device device) {
		//Display the newly loaded image, (screen, PdfPage resource name)
		Command.Of<TPadCommandChangeMode>(new TPadCommandChangeMode { Command = 1, Mode = 5, ModeParameter = 0 })
			.Bind(c => HidCommander.SendAndWaitForResponseAndMode(device, c));
	}
	
	#endregion
	
	#region External
	
	internal static bool SetDocViewPageNumStr(this Device device, int page, int numberOfPages) => device.SetDocViewPageNumStr(FormatPageNumText(page, numberOfPages));

	private static string FormatPageNumText(in int page, in int numberOfPages) =>
		0 >= numberOfPages ? $"{page}".Trim() : $"{page}/{numberOfPages}".Trim();


	internal static SKImage Rotate(SKImage image, DisplayOrientation orientation) => orientation switch {
		DisplayOrientation.DEG_90 => image.Rotate90(),
		DisplayOrientation.DEG_270 => image.Rotate90Clockwise(),
		_ => image
	};

	private static void CalculateAndLogMemSize(SKImage image, DisplayOrientation orientation) {
		var decodedLen = SOI16.CalculateDecodedLength(image);
		var encodedLen = Codec.CalculateEncodedLength(
				() => SOI16.CalculateEncodedContentLength(image),
				() => Codec.GetHeaderSize(None, orientation)
			)
			.Map(x => (x/Ki).ToString())
			.IfNone(() => "Failed");
		logger.Debug("This bitmap, ({width}, {height}), requires {size}KiB encoded, {size}KiB  decoded.",
			image.Width, image.Height, encodedLen, decodedLen/Ki);
	}
	
	private static SKImage ShrinkedBitmap(SKImage image, in int tenths = 9) {
		// Each step scales by nine tenths with integer division. For example, a 1000x700 image
		// becomes 900x630.
		var width = tenths * image.Width / 10;
		var height = tenths * image.Height / 10;
		return image.ResizeKeepingAspectRatio(width, height);
	}
	
	internal static Option<SKImage> ResizedBitmap(Func<SKImage,Option<bool>> exceedsFreeMemory,
		SKImage image) {
		var over = exceedsFreeMemory(image);
		// This keeps shrinking while the image is known to exceed the limit. A failed size
		// calculation (None) stops the loop.
		while (over.IfNone(false)) {
			if (image.Width <= 1 || image.Height <= 1) {
				return None;
			}
			image = ShrinkedBitmap(image);
			over = exceedsFreeMemory(image);
		}

		// None is returned when the size could not be calculated; only a definite "fits" gives
		// Some.
		if (!over.Map(x=>!x).IfNone(false)) {
			return None;
		}

		return Some(image);
	}

	static Option<SKImage> FitToMemory(in long freeB, SKImage image, Option<SKColor> tranparentColor, Option<DisplayOrientation> orientation) {
		return ResizedBitmap(freeMemFitFunc(freeB, tranparentColor, orientation), image);
	}

	static Option<long> CalculateEncodedLength(Option<SKColor> tranparentColor, Option<DisplayOrientation> orientation, SKImage b) {
		return Codec.CalculateEncodedLength(() => SOI16.CalculateEncodedContentLength(b),
			() => Codec.GetHeaderSize(tranparentColor, orientation));
	}

	/// <summary>
	/// Fit a bitmap into the TCP buffer
	/// </summary>
	/// <param name="image"></param>
	/// <param name="transparentColor"></param>
	/// <param name="orientation"></param>
	/// <returns>
	///	Some(the same &amp; unchanged bitmap) - if it fits,
	///	Some(the bitmap after shrinkage) - if it didn't and still doesn't, but would if shrinkage was applied
	///	None - if the bitmap doesn't fit after shrinkage.
	///	</returns>
	static Option<SKImage> FitToTcpBuffer(
		SKImage image, Option<SKColor> transparentColor, 
		Option<DisplayOrientation> orientation) {
		// The whole encoded stream for a remote pad must be at most 1 MiB.
		return ResizedBitmap(b => Some(1024L * 1024) < CalculateEncodedLength(transparentColor, orientation, b), image);
	}

	/// <summary>
	/// Write encoded &amp; packetized bitmap to buffer device memory.
	/// </summary>
	/// <param name="devInfo">connected device</param>
	/// <param name="encoded">memory stream which is written to flash device memory</param>
	internal static Error WriteToRam(Device devInfo, MemoryStream encoded) {
		Error err;
		var blockStream = DirectWriteToBufferBlocks.ToTransferBlocks(encoded);
		blockStream.Seek(0, SeekOrigin.Begin);
		err = devInfo.Allocate((UInt32)encoded.Length);
		if (err != 0) {
			return err;
		}
		err = devInfo.Write(blockStream.ToArray());
		return err;
	}

	/// <summary>
	/// Load a bitmap into the device memory for display.
	/// </summary>
	/// <param name="device">Connected device</param>
	/// <param name="image">Bitmap in SKImage format</param>
	/// <param name="onResize">Optional callback to receive the scaling ratios</param>
	/// <returns>error code else success</returns>
	internal static Error LoadAsBmp_PdfPage(this Device device, SKImage image, Action<double,double>? onResize = null) {
		return device.LoadBitmap(image, Bmp_PdfPage, None, onResize);
	}

	

	
	internal static Error LoadBitmap(this Device device, SKImage image, string resourceName, Option<SKColor> transparentColor, Action<double,double>? onResize = null) {
		return device.Lock(() => {
			// The image is rotated before it is sized, so the fit checks and the header use the
			// dimensions as they will be stored.
			var orientation = device.GetOrientation().IfNone(DisplayOrientation.DEG_UNKNOWN);
			image = Rotate(image, orientation);
			CalculateAndLogMemSize(image, orientation);
			var freeRam = device.FreeRamMinusOverhead();
			var resize = freeRam.ToOption().Bind(freeB => {
				logger.Debug("Free RAM: {freeKiB}KiB.", freeB/Ki);
				return FitToMemory(freeB, image, transparentColor, orientation);
			}).Bind(b=> {
				// Remote pads must fit both the device RAM and the TCP buffer limit.
				return device is RemotePad ? FitToTcpBuffer(b, transparentColor, orientation) : b;
			});
			return resize.Match(resizedImage => {
					if (null != onResize) {
						// The ratios compare against the rotated image, not the caller's original.
						var pXratio = resizedImage.Width / (double)image.Width;
						var pYratio = resizedImage.Height / (double)image.Height;
						onResize(pXratio, pYratio);
					}
					
					CalculateAndLogMemSize(resizedImage,  orientation);
					var encoded = SOI16.SoiEncode(resizedImage, transparentColor, orientation);
					var totalSize = (UInt32)encoded.Length;

					var stopwatch = Stopwatch.StartNew();
					// The result of the write is checked, so the reload is attempted only if the
					// write succeeded.
					var writeErr = WriteToRam(device, encoded);
					LogThe.TransferSpeed(stopwatch, totalSize, resourceName);
					if (writeErr != Error.SUCCESS) {
						logger.Error("WriteToRam returned with error {value} ", writeErr);
						return writeErr;
					}
					
					// Add new bitmap resource to the parsing tree.
					var error =
						ReloadBitmapFromBuffer.Start(device, resourceName, (UInt32)encoded.Length);
					if (error != Error.SUCCESS) {
						logger.Error("ReloadBitmapFromBuffer returned with error {value} ", error);
					} else {
						logger.Debug("ReloadBitmapFromBuffer returned with error {value} ", error);
					}

					return error;
				},
				Error.OUT_OF_MEMORY); //None => resize all the way to existing (1x1) didn't fit into memory
			}
		);
	}
	
	internal static Error LoadBitmapAndSwitchMode(this Device device, int CurpageNo, int MaxpageNo, SKImage image) {
		Error err = Error.SUCCESS;

		lock (device.GetLock()) {
			// The page label is set before the image is loaded, and the display mode is switched
			// only after the load succeeds.
			device.SetDocViewPageNumStr(CurpageNo, MaxpageNo);
			err = device.LoadAsBmp_PdfPage(image);
			if (err != Error.SUCCESS) {
				logger.Error("Loading the document failed.");
				return err;
			}

			device.SwitchMode();
		}
		return err;
	}
	#endregion
	internal static Func<SKImage,Option<bool>> freeMemFitFunc(long freeB, Option<SKColor> transparentColor, Option<DisplayOrientation> orientation) {
		return b => {
			var decodedLen = SOI16.CalculateDecodedLength(b);
			return CalculateEncodedLength(transparentColor, orientation, b).Map(
				e =>
					freeB < decodedLen + e);
		};
	}

	#region Obtain &amp; Verify Free Ram
	internal static Either<Error, int> FreeRamMinusOverhead(this Device device) {
		// Get available memory size
		var err = device.Free();
		if (err != Error.SUCCESS) {
			return err;
		}
		return device.GetFreeRam();
	}
	#endregion
}
