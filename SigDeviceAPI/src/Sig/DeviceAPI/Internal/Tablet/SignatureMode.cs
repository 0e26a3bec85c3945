/*
 * Starts signature capture. It stops any active listener, resets the stopwatch handler, then
 * attaches bio-data listeners for the given cryptoId and signature event listeners, and always
 * reports SUCCESS.
 */
using Sig.CustomExtensions;
using NLog;
using TabletPc;

namespace Sig.DeviceAPI.Internal.Tablet
{
    internal class SignatureMode
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public static Error Enter(byte cryptoId)
        {
            logger.Debug("Starting to capture.");

            ListenerBase.StopAnyListener();
            SignatureDevice.AssignStopWatchResetHandler();
            SignatureDevice.SetupBioDataListeners(cryptoId);
            SignatureDevice.SetupSignatureEventListeners();

            return Error.SUCCESS;
        }
    }
}
