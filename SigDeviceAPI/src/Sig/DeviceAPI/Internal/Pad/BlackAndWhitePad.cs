/*
 * Extension methods that return deferred calls to put a device into black-and-white signature
 * mode, optionally first rendering an image and sending its pixels.
 */
using System;
using NLog;
using Sig.DeviceAPI.Internal.Helper;
using Sig.DeviceCom;
using SkiaSharp;
using static Sig.DeviceCom.DeviceEx;
using LanguageExt;

namespace Sig.DeviceAPI.Internal.Pad;

internal static class BlackAndWhitePad {
	static readonly Logger logger = LogManager.GetCurrentClassLogger();

	#region Black and White

	internal static Func<Error> StartBwSignature(this Device device, SKImage image) => () => device.StartBwSignature(image.BwRender());

	internal static Func<Error> StartBwSignature(this Device device) => () => ModeSwitch.ToSignature(device);

	static Error StartBwSignature(this Device device, byte[] image) {
		// Errors from the prepare switch and the pixel send are only logged, so the run switch
		// always executes and alone decides the returned error.
		var err = ModeSwitch.ToSignatureBmpPrepare(device);
		if (err != Error.SUCCESS) {
			logger.Warn("A mode switch gave this error: {0}.", err);
		}
		err = device.SendEncodedPixels(image);
		if (err != Error.SUCCESS) {
			logger.Warn("Sending this image gave the error: {0}.", err);
		}
		return ModeSwitch.ToSignatureBmpRun(device);
	}
	#endregion
}
