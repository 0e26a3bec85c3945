/*
 * Switches the pad between its modes by sending the change-mode command, with one shortcut method
 * per mode. Each switch first reads the current mode and sends nothing when it already matches, so
 * a repeated switch call costs one status query.
 */
using NLog;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using static LanguageExt.Prelude;
using static Sig.Driver.Pad.State;

namespace Sig.Driver.Pad
{
    internal static class ModeSwitch
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        #region State Properties
        private static object ComLock => State.ComLock;

        private static USBDeviceInfo? DevInfo => DeviceState.USBDeviceInfo;
        #endregion

        internal static Error ToCustomerLogo() => ToMode(PadMode.CustomerLogo);
        internal static Error ToConfiguration() => ToMode(PadMode.Configuration);
        /// <summary>
        /// Only this variant passes mode parameter 1; the other shortcuts send 0.
        /// </summary>
        internal static Error ToConfigurationWithBackground() => ToMode(PadMode.Configuration, 1);
        internal static Error ToSignature() => ToMode(PadMode.Signature);
        internal static Error ToSignatureBmpPrepare() => ToMode(PadMode.SignatureBmpPrepare);
        internal static Error ToSignatureBmpRun() => ToMode(PadMode.SignatureBmpRun);
        internal static Error ToSimpleDialog() => ToMode(PadMode.SimpleDialog);
        internal static Error ToMode(PadMode mode, byte modeParameter = 0)
        {
            // AlreadyIn gives false when the mode cannot be read, so an unknown state leads to a
            // switch attempt rather than a skip.
            if (AlreadyIn(mode)) return Error.SUCCESS;
            TPadCommandChangeMode changeMode = new TPadCommandChangeMode() {
                Command = (byte)TPadCommands.PAD_CMD_CHANGE_MODE,
                Mode = (byte)mode,
                ModeParameter = modeParameter
            };
            Error error;
            lock (ComLock)
            {
                // ReSharper disable once UseNullPropagation
                if (DevInfo == null)
                {
					return Error.DeviceNotConnected;
				}
                // Uses the mode-change response routine rather than the generic command response.
                var response = TWelrarenComHIDCommander.SendAndWaitForModeChangeResponse(DevInfo.DeviceHandle, 0, changeMode);
                if (!response.HasValue)
                {
                    return Error.GENERAL_FAILURE;
                }
                error = (Error)response.Value.CmdParam;
            }
            // The error is logged after the lock is released, and only the reply's status decides
            // the result.
            if(error != Error.SUCCESS)
            {
                logger.Error("Could not switch to mode, {error}", new { mode, error });
            }
            return error;
        }

        /// <summary>
        /// A readable mode is compared with the requested one, and an unreadable mode counts as
        /// false.
        /// </summary>
        private static bool AlreadyIn(PadMode mode) => ModeState.GetModeOpt().
            Map<bool>(x =>  mode == x).
            Match<bool>(identity, false);
    }
}
