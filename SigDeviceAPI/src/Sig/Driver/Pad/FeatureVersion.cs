/*
 * Reads the version of each pad feature through ConfigDescriptor queries sent under the shared
 * lock.
 */
using System;
using System.Collections.Generic;
using LanguageExt;
using NLog;
using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using static Sig.DeviceCom.TPadCommand;
using static LanguageExt.Prelude;

namespace Sig.Driver.Pad
{
    internal static class FeatureVersion
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private static USBDeviceInfo DevInfo { get { return DeviceState.USBDeviceInfo; } }

        /// <summary>
        /// Issues one device query per FeatureId value, in ascending order. Each id maps to
        /// Some(version), or to None when its query fails.
        /// </summary>
        internal static Map<FeatureId, Option<int>> Query()
        {
            return AllFeatureID()
                .Map(featureID => new System.ValueTuple<FeatureId, Option<int>>(featureID, QueryVersion(featureID)))
                .ToMap()
                ;
        }

        /// <summary>
        /// Enum.GetValues lists every declared member, and sorting orders them by their underlying
        /// values.
        /// </summary>
        private static IEnumerable<FeatureId> AllFeatureID()
        {
            Array enumValues = Enum.GetValues(typeof(FeatureId));
            List<FeatureId> list = new();
            foreach (FeatureId value in enumValues)
            {
                list.Add(value);
            }
            list.Sort();
            return list;
        }

        /// <summary>
        /// Returns None when Query returns null, which covers no device, no response and a response
        /// that does not convert.
        /// </summary>
        internal static Option<int> QueryVersion(Sig.DeviceCom.FeatureId featureId)
        {
            var response = Query(featureId);
            if (response == null)
            {
                return None;
            }

            return Some<int>(response.Value.Version);
        }

        /// <summary>
        /// A missing response is logged, and the null-conditional chain then returns null instead
        /// of converting. Otherwise the raw response bytes are read as a FeatureResponse.
        /// </summary>
        internal static FeatureResponse? Query(Sig.DeviceCom.FeatureId FeatureId)
        {
            FeatureQuery FeatureQueryStruct = new FeatureQuery{
                Command = (byte) ConfigDescriptor,
                FeatureId = FeatureId};
            
            {
                lock (State.ComLock)
                {
                    if (DevInfo == null)
                    {
                        logger.Error("No device selected. EnumerateDevices, SetDevice.");
                        return null;
                    }

                    var resp = TWelrarenComHIDCommander.SendAndWaitForCommandResponse(DevInfo.DeviceHandle, FeatureQueryStruct);
                    if (resp == null)
                    {
                        logger.Error("Failed to query for the feature version.");
                    }

                    return resp?.ToByteArray()?.ToStructure<FeatureResponse>();
                }
            }
        }
    }
}
