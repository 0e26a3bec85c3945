/*
 * Gets, sets, persists and resets named configuration variables on the pad. Get, Set and Persist
 * go through the SSP commander and address the configuration handler component, whose index
 * GetComponentId looks up on the device info. Reset instead sends a HID command that carries the
 * variable name. Each operation holds the shared communication lock and first checks that a device
 * is present.
 */
using NLog;

using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;

namespace Sig.Driver.Pad
{
    static class PadConfigVar
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// Returns null both when no device is present and when the device info lists no
        /// configuration handler component.
        /// </summary>
        static int? GetComponentId()
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return null;
                }

                return DevInfo.GetComponentIndex(TComponentType.CT_CONFIGURATION_HANDLER);
            }
        }

        /// <summary>
        /// Returns whatever the commander yields for the name. Null also covers a missing device or
        /// component, and PadButtons skips variables that come back null.
        /// </summary>
        internal static string? Get(string name)
        {
            logger.Debug("Input = {varName}", name);
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return null;
                }

                var componentId = GetComponentId();
                if (!componentId.HasValue)
                {
                    logger.Error("Could not get component Id.");
                    return null;
                }

                var response = TWelrarenComSSPCommander.GetConfigurationVariable(DevInfo.DeviceHandle, componentId.Value,
                    name);
                return response;
            }
        }

        /// <summary>
        /// A null value is ignored before any device access, so it never clears a variable.
        /// Failures here are only logged, because the method returns nothing.
        /// </summary>
        internal static void Set(string name, string? value)
        {
            logger.Debug("Inputs = {inputs}", new {name, value});
            if (value == null)
                return;
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return;
                }

                var componentId = GetComponentId();
                if (!componentId.HasValue)
                {
                    logger.Error("Could not get component Id.");
                    return;
                }

                TWelrarenComSSPCommander.SetConfigurationVariable(DevInfo.DeviceHandle, componentId.Value, name, value);
            }
        }

        internal static void Persist(string name)
        {
            logger.Debug("Inputs = {inputs}", new {name});
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return;
                }

                var componentId = GetComponentId();
                if (!componentId.HasValue)
                {
                    logger.Error("Could not get component Id.");
                    return;
                }

                TWelrarenComSSPCommander.PersistConfigurationVariable(DevInfo.DeviceHandle, componentId.Value, name);
            }
        }

        internal static Error Reset(string name)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return Error.DeviceNotConnected;
                }

                // The name is packed with ToAsciiMax20 into the command's VarName field.
                var cmd = new TPadResetConfigurationVariable
                {
                    Command = (byte) Sop.CMD_RESET_SETTINGS_VAR,
                    VarName = name.ToAsciiMax20()
                };

                var response = TWelrarenComHIDCommander.SendAndWaitForCommandResponse
                    (DevInfo.DeviceHandle, WelrarenComNative.WRITE_ENDPOINT, cmd);
                if (!response.HasValue)
                    return Error.GENERAL_FAILURE;
                // The reply's CmdParam byte is the device status; no reply gives GENERAL_FAILURE.
                return (Error) response.Value.CmdParam;
            }
        }
    }
}
