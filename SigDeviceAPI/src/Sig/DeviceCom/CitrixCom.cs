/*
 * Connects the device layer to a signature device through a native Citrix library instead of a TCP
 * socket. Initialize points the TCPWrapper's send, sendAndReceive, disconnect and data-received
 * hooks at this class, then opens a session and registers two native callbacks. Requests go out as
 * serialized byte arrays. Replies come back asynchronously on the result callback and are stored
 * in TCPCom.replies by message ID, where TCPCom.WaitForReply picks them up. Unsolicited events
 * arrive on the event callback and are sent on by function ID.
 */
using LanguageExt;
using NLog;
using Sig.DeviceCom;
using Sig.DeviceCom.Remote;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom
{
	internal class CitrixCom
	{
		/// <summary>
		/// The GCHandles keep the callback delegates reachable, so the garbage collector does not
		/// collect them while native code still holds the function pointers taken from them.
		/// </summary>
		static GCHandle   EventCallBackGCHandle;
		static GCHandle   ResultCallBackGCHandle;
		static IntPtr     EventCallBackAddress;
		static IntPtr     ResultCallBackAddress;

		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerGetLastError", CharSet = CharSet.Unicode)]
		public static extern int ServerGetLastError();

		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerStartSession", CharSet = CharSet.Unicode)]
		public static extern int ServerStartSession(int argc, string argv);

		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerCloseSession", CharSet = CharSet.Unicode)]
		public static extern int ServerCloseSession(int argc, string argv);

		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerRegisterResultCallBackFunction", CharSet = CharSet.Unicode)]
		public static extern int ServerRegisterResultCallBackFunction(IntPtr yourFnc);

		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerRegisterEventCallBackFunction", CharSet = CharSet.Unicode)]
		public static extern int ServerRegisterEventCallBackFunction(IntPtr yourFnc);

		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerRegisterFarFunction", CharSet = CharSet.Unicode)]
		public static extern int ServerRegisterFarFunction(byte[] senddata, int len);

		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerSessionReset", CharSet = CharSet.Unicode)]
		public static extern int ServerSessionReset(int argc, string argv);

		/// <summary>
		/// Returns a pointer to an ANSI string of log entries separated by '&amp;';
		/// ServerSessionFreeLog must be called once the string has been copied out.
		/// </summary>
		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerSessionLog", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr ServerSessionLog();

		[DllImport("SigDeviceCitrixTxLib.dll", EntryPoint = "ServerSessionFreeLog", CallingConvention = CallingConvention.Cdecl)]
		public static extern void ServerSessionFreeLog();

		static readonly Logger  logger = NLog.LogManager.GetCurrentClassLogger();

		/// <summary>
		/// Runs before any member of the class is first used, so the callback addresses already
		/// exist when connect registers them; if creating them fails, the error is only logged.
		/// </summary>
		static CitrixCom()
		{
			try
			{
				var eventCallback = new TPFCallBackMechanism(citrixEventcallback);
				var resultCallback = new TPFCallBackMechanism(citrixResultcallback);


				EventCallBackGCHandle   = GCHandle.Alloc(eventCallback, GCHandleType.Normal);
				ResultCallBackGCHandle  = GCHandle.Alloc(resultCallback, GCHandleType.Normal);
				EventCallBackAddress    = Marshal.GetFunctionPointerForDelegate(eventCallback);
				ResultCallBackAddress   = Marshal.GetFunctionPointerForDelegate(resultCallback);
			}
			catch (Exception e)
			{
				logger.Error($"CitrixCom constructor Exception : {{msg}}", e.Message);
			}
		}
		

		/// <summary>
		/// Every later call through the wrapper is routed to this class; the return value is only
		/// the outcome of connect.
		/// </summary>
		internal static bool Initialize( TCPWrapper tcpWrapper)
		{
			tcpWrapper.disconnect           = Disconnect;
			tcpWrapper.send                 = x => Send(x);
			tcpWrapper.sendAndReceive       = SendAndReceive;
			tcpWrapper.setDataReceived      = x => TCPCom.dataReceived = x;

			return connect();
		}

		/// <summary>
		/// Returns true only when the native close returns 0. Any exception is logged and turned
		/// into false.
		/// </summary>
		internal static bool Disconnect()
		{

			try
			{
				var resFF = ServerCloseSession(0, "");
				logger.Debug("ServerCloseSession returned exit code {res}", resFF);
				IntPtr res	= ServerSessionLog();
				string xxxx = Marshal.PtrToStringAnsi(res);
				ServerSessionFreeLog();
				// The native log is split on '&', and each entry that contains "Error" is logged
				// at error level, the rest at debug level.
				string[] allLogs = xxxx.Split('&');
				logger.Debug("------- ServerCloseSession Logs from citrix dll ---------");
				foreach (var log in allLogs)
				{
					if(log.Contains("Error"))
						logger.Error(log);
					else
						logger.Debug(log);
				}
				logger.Debug("--------------------------------------");
				return resFF == 0;
			}
			catch (Exception e)
			{
				logger.Info($"ServerCloseSession Exception with message = {{test}}", e.Message);
			}
			return false;
		}

		/// <summary>
		/// Sends the request bytes without waiting; a native result of 0 counts as success.
		/// </summary>
		internal static bool          Send(Sig.DeviceCom.Remote.Request x) 
		{
			try
			{
				var data = x.ToArray();
				int reert = ServerRegisterFarFunction(data, data.Length);

				return reert == 0;
			}
			catch (Exception e)
			{
				logger.Error(e);
			}
			logger.Debug("Send failed");
			return false;
		}

		/// <summary>
		/// When Send fails this returns None at once; otherwise it blocks until a reply with the
		/// request's messageId appears or the timeout passes.
		/// </summary>
		internal static Option<Reply> SendAndReceive(Sig.DeviceCom.Remote.Request request, TimeSpan timeout)
		{
			return  Send(request) ? 
				     TCPCom.WaitForReply(request.messageId, timeout) : None;
		}

		internal static bool connect()
		{
			try
			{
				// The Option chain short-circuits: the result callback is registered only if the
				// session started, and the event callback only if that registration succeeded. The
				// result is true only when all three steps return Some.
				return StartSession()
						.SelectMany(x => RegisterResultcallback(), (x, y) => new { x, y })
						.SelectMany(a => RegisterEventcallback(), (a, z) => z)
						.IsSome;
			}
			catch (Exception e)
			{
				logger.Info(e.Message);
			}
			return false;
		}


		private static Option<bool> StartSession()
		{
			try
			{
				logger.Info("Initializing ServerStartSession");
				int res = ServerStartSession(0, "");
				logger.Debug("ServerSessionLog returned value = " + res);

				IntPtr resFF = ServerSessionLog();
				string xxxx = Marshal.PtrToStringAnsi(resFF);
				ServerSessionFreeLog();
				string[] allLogs = xxxx.Split('&');
				logger.Debug("------- Logs from citrix dll ---------");
				foreach (var log in allLogs)
				{
					if (log.Contains("Error"))
						logger.Error(log);
					else
						logger.Debug(log);
				}
				logger.Debug("--------------------------------------");

				if (res == 0)
				{
					logger.Info("ServerStartSession successful");
					// A successful start clears the stored replies, so replies left over from an
					// earlier session cannot match new message IDs.
					TCPCom.replies = TCPCom.replies.Clear();
					return true;
				}
				else
				{
					logger.Error("ServerStartSession Failed with Error = " + res);
				}
			}
			catch (Exception e)
			{
				logger.Error("Exception with message = {test}", e.Message);
			}

			return None;
		}

		private static Option<bool> RegisterResultcallback()
		{
			var res = ServerRegisterResultCallBackFunction(ResultCallBackAddress);
			return res == 0 ? true : None;
		}
		
		private static Option<bool> RegisterEventcallback()
		{
			var res = ServerRegisterEventCallBackFunction(EventCallBackAddress);

			return res == 0 ? true : None;
		}




		/// <summary>
		/// Delegate signature shared by both native callbacks: a pointer to the packet bytes and
		/// their length.
		/// </summary>
		public delegate void TPFCallBackMechanism(IntPtr senddata, int len);
		internal static void citrixResultcallback(IntPtr Data, int len)
		{
			try
			{
				byte[] data = new byte[len];
				Marshal.Copy(Data, data, 0, len);
				var full   = data.ToList();
				var sfd    = new ReceviedData();

				// The payload offset is the serialized length of a default header, taken before
				// the real header is parsed.
				var i      = sfd.Header.ToArray().Length;

				// If the header cannot be parsed, Header becomes null, and the next line throws;
				// the catch block logs that error and the packet is dropped.
				sfd.Header  = Remote.TPackageHead.Of(full).IfNoneUnsafe(() => null);
				sfd.PayLoad.AddRange(full.GetRange(i, (int)(sfd.Header.uDataLen - i)));

				var id     = sfd.Header.ulMessageID;

				// Replies are keyed by message ID under TCPCom.lockObject, which is where
				// WaitForReply looks for them.
				lock (TCPCom.lockObject)
					TCPCom.replies = TCPCom.replies.Add(id, sfd);
			}
			catch (Exception e)
			{
				logger.Error(e);
			}
		}

		internal static void citrixEventcallback(IntPtr Data, int len)
		{
			try
			{
				byte[] data = new byte[len];
				Marshal.Copy(Data, data, 0, len);
				var full = data.ToList();
				var sfd = new ReceviedData();

				var i = sfd.Header.ToArray().Length;

				sfd.Header = Remote.TPackageHead.Of(full).IfNoneUnsafe(() => null);
				sfd.PayLoad.AddRange(full.GetRange(i, (int)(sfd.Header.uDataLen - i)));

				// Only the low 8 bits of the message ID select the function, e.g. 0x1234 gives
				// 0x34. IDs not handled in the switch are ignored.
				var fnId = (Remote.TFunctionID)(sfd.Header.ulMessageID & 0xFF);
				switch (fnId)
				{
					case Remote.TFunctionID.FNC_OnDataReceivedHandler:
						OnDataReceivedHandler(sfd);
						break;

					// Both a remote connect and a remote disconnect are reported as device
					// removal.
					case Remote.TFunctionID.FNC_RemoteInterface_RemoteConnect:
					case Remote.TFunctionID.FNC_RemoteInterface_RemoteDisconnect:
						TCPWrapper.InvokeDeviceRemoved();
						break;
				}
			}
			catch (Exception e)
			{
				logger.Error(e);
			}
		}

		/// <summary>
		/// Passes the payload bytes to TCPWrapper.dataReceived if a handler is set. Try turns any
		/// exception into None.
		/// </summary>
		internal static Option<Unit> OnDataReceivedHandler(Reply reply) => Try(() =>
		{
			var code        = (PacketType)(reply.Header.dwEvent_Type);
			var mask        = reply.Header.dwEvent_Mask;

			var data        = reply.PayLoad.ToArray();

			TCPWrapper.dataReceived.Iter(x => { x(data); });
			return unit;
		}).ToOption();
	}
}
