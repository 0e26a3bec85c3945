/*
 * Decides whether the selected pad supports the enhanced CryptoID by querying the
 * ENHANCED_CRYPTOID_SUPPORT feature, and turns the answer into the graphic enable mode byte to
 * use.
 */
using LanguageExt;
using NLog;
using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using static Sig.DeviceAPI.Error;
using static Sig.DeviceCom.TPadCommand;

namespace Sig.Driver.Pad
{
    internal class CryptoID
    {
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static object ComLock { get { return State.ComLock; }  }
        private static USBDeviceInfo DevInfo { get { return DeviceState.USBDeviceInfo; } }

        /// <summary>
        /// Sends the feature query under the lock. A feature version above 0 yields (SUCCESS,
        /// true). No response, an unconvertible response or version 0 all yield (GENERAL_FAILURE,
        /// null), so false is never returned.
        /// </summary>
        internal static (Error err, bool? boolean) IsV2Supported(uint deviceHandle)
        {
            lock (ComLock)
            {
                FeatureQuery FeatureQuryStruct = new FeatureQuery();
                FeatureQuryStruct.Command = (byte)ConfigDescriptor;
                FeatureQuryStruct.FeatureId = FeatureId.ENHANCED_CRYPTOID_SUPPORT;

                TPadResponseData? resp = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(deviceHandle, FeatureQuryStruct);
                if (resp == null)
                {
                    logger.Error("Could not query for CryptoId-v2 support.");
                    return (GENERAL_FAILURE, null);
                }

                var info = resp.Value.ToByteArray()?.ToStructure<FeatureResponse>();
                if (info != null && 0 < info.Value.Version)
                {
                    return (SUCCESS, true);
                }

                return (GENERAL_FAILURE, null);
            }
        }

        /// <summary>
        /// Checks for a selected device before the overload it delegates to takes the lock.
        /// </summary>
        internal static (Error err, bool? boolean) IsV2Supported()
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. EnumerateDevices, SetDevice.");
                return (Error.DeviceNotConnected, null);
            }
            return IsV2Supported(DevInfo.DeviceHandle);
        }

        /// <summary>
        /// Returns null when no device is selected. It returns CRYPTOID_V2 only when support is
        /// confirmed, and plain CRYPTOID in every other case, including a failed query.
        /// </summary>
        internal static byte? CryptoIdChoice()
        {
            if (DevInfo == null)
            {
                logger.Error("No device selected. EnumerateDevices, SetDevice.");
                return null;
            }
            var isCidv2 = IsV2Supported().boolean;
			return (byte?) ((isCidv2 == true) ? GraphicEnableMode.CRYPTOID_V2 : GraphicEnableMode.CRYPTOID);
        }
    }
}
