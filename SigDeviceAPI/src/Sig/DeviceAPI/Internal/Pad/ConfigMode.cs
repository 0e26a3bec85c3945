/*
 * Runs a caller's function under the device lock after switching the device to configuration mode
 * with background.
 */
using System;
using LanguageExt;
using NLog;
using Sig.DeviceAPI.Internal.Helper;
using Sig.DeviceCom;
using static LanguageExt.Prelude;
using static Sig.DeviceCom.DeviceEx;

namespace Sig.DeviceAPI.Internal.Pad;

internal static class ConfigMode {
	static readonly Logger logger = LogManager.GetCurrentClassLogger();

	internal static Either<Error, R> RunInConfigMode<R>(Device device, Func<Either<Error,R>> func) {
		return device.Lock(() => {
			var err = ModeSwitch.ToConfigurationWithBackground(device);
			// A failed switch skips func and returns the switch error as Left.
			if (err != Error.SUCCESS) {
				logger.Error("No or unsuitable device selected. EnumerateDevices, SetDevice.");
				return Left<Error, R>(err);
			}
			return func();
		});
	}

	internal static R? RunInConfigMode<R>(Device device, Func<R?> func) {
		return device.Lock(() => {
			// The switch result is discarded here, so func runs whatever the switch returned.
			ModeSwitch.ToConfigurationWithBackground(device);
			return func();
		});
	}
	
	
}
