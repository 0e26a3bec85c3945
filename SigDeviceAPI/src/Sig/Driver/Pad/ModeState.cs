/*
 * Reads the pad's status reply and exposes its mode byte in several shapes: a TErrorCode with an
 * out parameter, an Error tuple, a nullable PadMode, and LanguageExt Options. Each shape goes
 * through GetState, which queries the device under State.ComLock.
 */
using System;
using LanguageExt;
using NLog;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.Driver.Pad
{
    internal static class ModeState
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// response is set to null first, so it stays null on every failure path. An exception from
        /// the status query is logged and returned as RETVAL_GENERAL_FAILURE.
        /// </summary>
        internal static TErrorCode GetState(out TPadResponseModeState? response)
        {
            response = null;
            lock (State.ComLock)
            {
                if (DeviceState.USBDeviceInfo == null)
                {
                    return TErrorCode.DeviceNotConnected;
                }
                try
                {
                    response = TWelrarenComHIDCommander.GetPadStatus(DeviceState.USBDeviceInfo.DeviceHandle);
                    var ret = response.HasValue ? TErrorCode.SUCCESS : TErrorCode.RETVAL_GENERAL_FAILURE;
                    return ret;
                }
                catch (Exception e)
                {
                    logger.Error(e);
                    return TErrorCode.RETVAL_GENERAL_FAILURE;
                }
            }
        }

        internal static (Error, TPadResponseModeState?) GetState()
            => ((Error)GetState(out var ret), ret);

        internal static (Error, PadMode?) GetMode()
        {
            var error = GetState(out var state);
            // The byte is cast without checking that PadMode defines it; only GetModeOpt performs
            // that check.
            var mode = state == null ? default(PadMode?)
                : (PadMode)state.Value.Mode;
            return ((Error)error, mode);
        }

        internal static Option<bool> InConfigMode => GetModeOpt()
            .Map(x => PadMode.Configuration == x);

        /// <summary>
        /// Ignores the error code and relies on the state alone. None means there was no reply or
        /// the mode byte is not defined in PadMode.
        /// </summary>
        internal static Option<PadMode> GetModeOpt()
        {
            GetState(out var state);
            byte? mode = state==null ? default(byte?) : state.Value.Mode;
            return Optional(mode).Bind(ParsePadMode);
        }

        private static Option<PadMode> ParsePadMode(byte mode)
        {
            if (Enum.IsDefined(typeof(PadMode), mode))
            {
                return (PadMode)mode;
            }
            return None;
        }
    }
}
