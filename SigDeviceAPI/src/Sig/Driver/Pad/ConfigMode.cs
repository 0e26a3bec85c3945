/*
 * Runs a delegate under the communication lock after switching the pad to configuration mode with
 * background.
 */
using System;
using LanguageExt;
using NLog;
using Sig.DeviceAPI;

namespace Sig.Driver.Pad
{
    internal static class ConfigMode
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A failed switch is logged and returned as the Left value, and func is not called.
        /// </summary>
        internal static Either<Error,R> RunInConfigMode<R>(Func<Either<Error,R>> func)
        {
            return ComLock.Lock(() =>
            {
                var err = ModeSwitch.ToConfigurationWithBackground();
                if (err != Error.SUCCESS)
                {
                    logger.Error("No or unsuitable device selected. EnumerateDevices, SetDevice.");
                    return err;
                }
                return func();
            });
        }

        /// <summary>
        /// This overload ignores the switch result and calls func in every case.
        /// </summary>
        internal static R RunInConfigMode<R>(Func<R> func)
        {
            return ComLock.Lock(() =>
            {
                ModeSwitch.ToConfigurationWithBackground();
                return func();
            });
        }
    }
}
