/*
 * Reads and writes the pad's button bars, which are stored as configuration variables, and redraws
 * the sign pad so changes show. AdoptButtonBar reads the current mode, writes each button's config
 * string through PadConfigVar, optionally persists them, and calls Refresh only when the bar
 * belongs to the active mode. GetButtonBar takes variable names from a ButtonBarBuilder template
 * and reads each value from the device. Nested helpers take the shared lock again while it is
 * already held, which C# lock allows on the same thread.
 */
using System;

using NLog;

using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;

using com = Sig.DeviceCom.WelrarenComNative;

namespace Sig.Driver.Pad
{
    static class PadButtons
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();
        static object ComLock => State.ComLock;
        static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;

        /// <summary>
        /// Resends the given mode to the sign pad component. Both the component index and the
        /// mode's index are looked up on the device info, and any missing piece only logs an error
        /// and returns.
        /// </summary>
        internal static void Refresh(PadMode mode)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return;
                }
                var componentIndex = DevInfo.GetComponentIndex(TComponentType.CT_SIGNPAD);
                if (!componentIndex.HasValue)
                {
                    logger.Error("Could not get the component index of the sign pad component.");
                    return;
                }
                var modeIndex = DevInfo.GetSignPadModeIndex(mode);
                if (!modeIndex.HasValue)
                {
                    logger.Error("Could not get mode index. ");
                    return;
                }
                TWelrarenComSSPCommander.SendMode(DevInfo.DeviceHandle, componentIndex.Value, modeIndex.Value, mode);
            }
        }

        internal static void RefreshInSignatureMode()
        {
            Refresh(PadMode.Signature);
        }

        static void ForEachButtonConfig(ButtonBar buttonBar,
            Action<ButtonConfig> configValueAction)
        {
            foreach (var button in buttonBar.Configs.Values)
                configValueAction(button);
        }

        static void PersistAllButtonConfigs(ButtonBar buttonBar)
        {
            lock (ComLock)
                ForEachButtonConfig(buttonBar, buttonConfig => PadConfigVar.Persist(buttonConfig.ConfigVariable));
        }

        static void SetAllButtonConfigs(ButtonBar buttonBar)
        {
            lock (ComLock)
                ForEachButtonConfig(buttonBar,
                    buttonConfig => PadConfigVar.Set(buttonConfig.ConfigVariable, buttonConfig.ConfigString));
        }

        /// <summary>
        /// Compares raw integers, so a bar matches only when its ButtonBarMode number equals the
        /// mode number the device reports.
        /// </summary>
        static bool IsActiveBar(ButtonBar buttonBar, TPadResponseModeState state)
        {
            return (int) buttonBar.ButtonBarMode == state.Mode; // both mapped to PadMode in the end
        }

        internal static void AdoptButtonBar(ButtonBar buttonBar, bool persist = false)
        {
            lock (ComLock)
            {
                var (error, modeState) = ModeState.GetState();
                if (error != Error.SUCCESS || !modeState.HasValue)
                {
                    logger.Error("Failed getting the mode state, hence ...");
                    return;
                }

                // Writing comes before persisting and refreshing, so both of those steps act on
                // variables that already hold the new strings.
                SetAllButtonConfigs(buttonBar);
                if (persist)
                    PersistAllButtonConfigs(buttonBar);
                if (IsActiveBar(buttonBar, modeState.Value))
                    Refresh((PadMode) modeState.Value.Mode);
            }
        }

        internal static ButtonBar? GetButtonBar(ButtonBarMode buttonBarKind)
        {
            lock (ComLock)
            {
                if (DevInfo == null)
                {
                    logger.Error("No device selected. EnumerateDevices, SetDevice.");
                    return null;
                }

                var generation = DevInfo.Generation;

                var result = new ButtonBar(buttonBarKind);

                // The template supplies only variable names and kinds; each value is read back
                // from the device. Variables that fail to read are skipped, so the returned bar
                // can hold fewer buttons than the template.
                foreach (var dummyConfig in ButtonBarBuilder
                    .GetDummyButtonConfiguration(buttonBarKind, generation)
                    .Configs
                    .Values)
                {
                    var configString = PadConfigVar.Get(dummyConfig.ConfigVariable);
                    if (configString == null)
                    {
                        logger.Warn("Could not query this config variable: {varName}", dummyConfig.ConfigVariable);
                        continue;
                    }

                    result.Configs[dummyConfig.Kind] =
                        new ButtonConfig(dummyConfig.ConfigVariable, configString, dummyConfig.Kind);
                }

                return result;
            }
        }

        /// <summary>
        /// Resolves the bar for the mode the pad is currently in by casting the reported mode
        /// number to ButtonBarMode. Returns null if the state query fails.
        /// </summary>
        internal static ButtonBar? GetButtonBar()
        {
            lock (ComLock)
            {
                var error = (Error) ModeState.GetState(out var modeState);
                if (error != Error.SUCCESS || !modeState.HasValue)
                    return null;

                var buttonBarKind = (ButtonBarMode) modeState.Value.Mode;

                return GetButtonBar(buttonBarKind);
            }
        }
    }
}
