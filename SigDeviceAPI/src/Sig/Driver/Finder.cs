/*
 * Builds the list of attached pads while holding State.ComLock. The selected wrapper is
 * initialized, its device handles are read, and each handle is turned into a USBDeviceInfo, with
 * handles that give null dropped. The list is fully built before the lock is released, so every
 * per-device query runs under the lock.
 */
using System.Collections.Generic;
using System.Linq;

using Sig.DeviceCom;

using NLog;

namespace Sig.Driver
{
	/// <summary>
	/// Enumerates attached pads over the transport currently selected in
	/// TWelrarenComHIDCommander.communicationType; any other transport yields an empty sequence.
	/// </summary>
	static class Finder
	{
		static readonly Logger logger = LogManager.GetCurrentClassLogger();


		static void Initialize()
		{
			HidSharpWrapper.Initialize();
		}


		static bool InitializeTCP()
		{
			var result = TCPWrapper.Initialize();

			return result;
		}


		public static IEnumerable<USBDeviceInfo> Find()
		{
			// Initialization and all handle queries share this lock, so they cannot interleave
			// with other code that takes it.
			lock (State.ComLock)
			{
				switch (Sig.DeviceCom.TWelrarenComHIDCommander.communicationType)
				{
					case Sig.DeviceCom.CommunicationType.USB :
						Initialize();
						// Aggregate fills one List and returns it unchanged, so the result is
						// already materialized when the lock is released.
						var devices1 = HidSharpWrapper.GetDeviceHandles()
							.Aggregate
							(
								new List<USBDeviceInfo>(),
								(devices, deviceHandle) =>
								{
									var maybeDeviceInfo = USBDeviceInfo.FromHandle(deviceHandle, CommunicationType.USB);
									if (maybeDeviceInfo!=null)
									{
										devices.Add(maybeDeviceInfo);
									}
									return devices;
								}
								,
								(devices) =>
								{
									return devices;
								}
							);
						return devices1;
					case Sig.DeviceCom.CommunicationType.TCPIP :
						var devices1_ = new USBDeviceInfo[0] as IEnumerable<USBDeviceInfo>;
						// If TCP setup fails, the empty array is returned and no handles are
						// queried.
						if (!InitializeTCP())
						{
							return devices1_;
						}
						var devices2 = TCPWrapper.GetDeviceHandles()
							.Aggregate
							(
								new List<USBDeviceInfo>(),
								(devices, deviceHandle) =>
								{
									var maybeDeviceInfo = USBDeviceInfo.FromHandle(deviceHandle, TWelrarenComHIDCommander.communicationType);
									if (maybeDeviceInfo!=null)
									{
										devices.Add(maybeDeviceInfo);
									}
									return devices;
								}
								,
								(devices) =>
								{
									return devices;
								}
							);
						return devices2;
					default :
						var devices3 = new USBDeviceInfo[0] as IEnumerable<USBDeviceInfo>;
						return devices3;
				}
			}
		}
	}
}
