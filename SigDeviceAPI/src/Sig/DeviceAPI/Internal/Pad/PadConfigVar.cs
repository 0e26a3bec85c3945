/*
 * Reads, sets and persists named configuration variables on the pad's configuration-handler
 * component through the SSP commander. Each operation first looks up the component index. If the
 * pad has no such component, Get returns None and Set and Persist do nothing and return unit.
 */
using System;
using LanguageExt;
using NLog;
using Sig.DeviceAPI.Helper;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class PadConfigVar
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The lookup holds the device lock itself, so it can also be called from outside the
        /// locked methods below.
        /// </summary>
        static Option<uint> GetConfigurationHandlerComponentId(Sig.DeviceCom.Device device)
        {
            return device
                .Lock(() => device.ComponentIndex(TComponentType.CT_CONFIGURATION_HANDLER));
        }

        internal static Option<string> Get(Sig.DeviceCom.Device device, string name)
        {
            lock (device.GetLock())
            {
                // Returns None if the component or the variable is missing.
                return GetConfigurationHandlerComponentId(device)
                    .Bind(cid => TWelrarenComSSPCommander.GetConfigurationVariable(device, cid, name));
            }
        }

        /// <summary>
        /// Set the configuration value in Volatile Memory
        /// </summary>
        internal static Unit Set(Sig.DeviceCom.Device device, string name, string value )
        {
            lock (device.GetLock())
            {
                // A missing component skips the write silently, and the caller still gets unit.
                GetConfigurationHandlerComponentId(device)
                    .Do(cid => TWelrarenComSSPCommander.SetConfigurationVariable(device, cid, name, value));

                return unit;
            }
        }

        /// <summary>
        /// Makes the named variable's current volatile value permanent. Call it after Set, or the
        /// value stored is whatever the device held before.
        /// </summary>
        internal static LanguageExt.Unit Persist(Sig.DeviceCom.Device devInfo, string name)
        {
            logger.Debug("Inputs = {inputs}", new { name });

            lock (devInfo.GetLock())
            {
                return GetConfigurationHandlerComponentId(devInfo)
                    .Map(cid => TWelrarenComSSPCommander.PersistConfigurationVariable(devInfo, cid, name))
                    .IfNone(unit);
            }
        }
    }
}
