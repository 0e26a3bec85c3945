/*
 * Asks the pad for the version of each feature. Query() walks every FeatureId enum value in sorted
 * order and sends one query per ID with command 0x7d. It collects a map from ID to version, with
 * None wherever the device gave no usable answer. Each per-feature query takes the shared ComLock
 * on its own, so other threads can interleave between features.
 */
using System.Collections.Generic;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using LanguageExt;
using NLog;
using static LanguageExt.List;
using static LanguageExt.Map;
using static LanguageExt.Prelude;
using static Sig.DeviceCom.FeatureId;
using static Sig.DeviceAPI.State;
using static Sig.DeviceCom.HidSharpWrapper;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static class FeatureVersion
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        internal static Map<FeatureId, Option<int>> Query()
        {
            return AllFeatureID()
                .Map(featureID => (featureID, QueryVersion(featureID)))
                .ToMap();
        }

        private static IEnumerable<FeatureId> AllFeatureID()
        {
            // Enum.GetValues returns an untyped Array, so each value is cast back to FeatureId
            // before sorting by numeric value.
            var featureIDs = System.Enum.GetValues(typeof(FeatureId));
            var list = new List<FeatureId>();

            foreach (var featureID in featureIDs)
                list.Add((FeatureId) featureID);

            list.Sort();
            return list;
        }

        internal static Option<int> QueryVersion(FeatureId featureId)
        {
            var maybeResponse = Query(featureId);
            if (null == maybeResponse) return None;

            return Some((int) maybeResponse.Value.Version);
        }

        internal static FeatureResponse? Query(FeatureId FeatureId)
        {
            var cmd = new FeatureQuery
            {
                Command = 0x7d,
                FeatureId = FeatureId
            };

            lock (State.ComLock)
            {
                if (null == DevInfo)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return null;
                }

                var maybeResponse = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(
                    DevInfo.DeviceHandle,
                    0,
                    cmd);

                if (null == maybeResponse)
                    logger.Error("Failed to query for the feature version.");

                // The whole response, converted to bytes, is reinterpreted as a FeatureResponse. A
                // null response or a failed conversion yields null, which QueryVersion turns into
                // None.
                var payload = maybeResponse?.ToByteArray();
                return payload?.ToStructure<FeatureResponse>();
            }
        }
    }
}
