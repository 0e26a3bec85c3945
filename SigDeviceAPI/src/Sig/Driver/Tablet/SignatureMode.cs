/*
 * Prepares capture by stopping any running listener before installing the stopwatch reset handler
 * and the bio-data and signature listeners, then always returns SUCCESS.
 */
using NLog;

using Sig.DeviceAPI;
using Sig.DeviceCom;

namespace Sig.Driver.Tablet
{
	class SignatureMode
	{
		static readonly Logger logger = LogManager.GetCurrentClassLogger();


		public static Error Enter()
		{
			logger.Debug("Starting to capture.");

			ListenerBase.StopAnyListener();

			SignatureDevice.AssignStopWatchResetHandler();

			SignatureDevice.SetupBioDataListeners();
			SignatureDevice.SetupSignatureEventListeners();

			return Error.SUCCESS;
		}
	}
}
