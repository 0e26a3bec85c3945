using LanguageExt;
using NLog;
using Sig.DeviceAPI.Internal.Helper;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad;

/// <summary>
/// Queries whether the device reports the enhanced crypto ID feature.
/// </summary>
internal static class CryptoIdV2Support {
	/// <summary>
	/// Get the query on screen captures supported for this device.
	/// </summary>
	/// <param name="device">The device.</param>
	/// <returns>Some(true) if supported, None if no response was received.</returns>
	private static Option<bool> IsCryptoIdV2Supported(this Device device) {
		var response = FeatureVersionEx.QueryVersion(device, FeatureId.ENHANCED_CRYPTOID_SUPPORT);
		// Any version above 0 counts as supported. None means no response was received.
		return response.Map(v => 0 < v);
	}
}
