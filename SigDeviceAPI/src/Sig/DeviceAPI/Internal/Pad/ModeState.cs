/*
 * Reads the pad status under the device lock and turns it into a PadMode. A status with Result 0
 * and SubStatus 14 maps to Unknown. Otherwise the mode byte must be a defined PadMode value, or
 * the result is GENERAL_FAILURE. WaitForValidMode polls this until a mode is read or the timeout
 * passes.
 */
using System;
using System.Diagnostics;
using LanguageExt;
using NLog;
using Sig.DeviceCom;
using static Sig.DeviceCom.DeviceEx;
using static Sig.DeviceCom.HidCommander;
using static LanguageExt.Prelude;
using TS = System.TimeSpan;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class ModeState
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        
        internal static Either<Error, TPadResponseModeState> GetState(Device device)
        {
            lock (device.GetLock())
            {
                return GetPadStatus(device).ToEither(Error.GENERAL_FAILURE);
            }
        }

        /// <summary>
        /// Enum.IsDefined needs the byte argument to match PadMode's underlying type; otherwise it
        /// throws.
        /// </summary>
        static Option<PadMode> ParsePadMode(byte mode) =>
            Enum.IsDefined(typeof(PadMode), mode)
            ? (PadMode)mode
            : None;

        internal static Either<Error, PadMode> GetMode(Device device) =>
            from x in GetState(device)
            from r in x.Result is 0 && x.SubStatus is 14
                    ? PadMode.Unknown
                    : ParsePadMode(x.Mode).ToEither(Error.GENERAL_FAILURE)
                    
            select r;

        internal static Option<PadMode> GetModeOpt(Device device) =>
            GetMode(device).ToOption();

        /// <summary>
        /// Queries at least once even with a zero timeout and does not pause between queries. After
        /// a timeout the last Left is returned.
        /// </summary>
        internal static Either<Error, PadMode> WaitForValidMode(Sig.DeviceCom.Pad pad, TS timeout)
        {
            var watch = Stopwatch.StartNew();
            Either<Error, PadMode> result;
            do
            {
                result = GetMode(pad);
            } while (result.IsLeft && watch.Elapsed < timeout);

            logger.Debug("{x}", new {result, elapsed = watch.Elapsed, timeout});
            return result;
        }
    }
}
