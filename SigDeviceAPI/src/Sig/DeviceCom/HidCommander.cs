using System.Diagnostics;
using LanguageExt;
using Sig.CustomExtensions;
using static LanguageExt.Prelude;

namespace Sig.DeviceCom;

/// <summary>
/// The pad command protocol over 65-byte feature reports (codes and layouts: TPadCommand), and the
/// transport chosen for the whole process.
/// </summary>
internal static class HidCommander
{
    static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    static readonly TimeSpan replyTimeout = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Mode changes may take long: calibration answers only when it has finished.
    /// </summary>
    static readonly TimeSpan modeTimeout = TimeSpan.FromSeconds(60);

    internal static CommunicationType communicationType { get; set; } = CommunicationType.USB;

    /// <summary>
    /// Makes the USB receiver poll for input reports instead of waiting in a blocking read.
    /// </summary>
    internal static bool forceGetinputReport { get; set; }

    /// <summary>
    /// Sends one report and reads replies until the pad answers this command (byte 1 echoes it and
    /// byte 2 no longer says IN_RROGRESS); None after the timeout. A failing transport throws
    /// "SetFeature failed." or "GetFeature failed.", which the Driver reports as a lost connection.
    /// The exchange holds the device lock, so the pollers' commands cannot take the reply.
    /// </summary>
    internal static Option<byte[]> SendAndWaitForReply(Device device, byte[] report, TimeSpan timeout)
    {
        lock (device.GetLock())
            return SendAndWaitForReplyNow(device, report, timeout);
    }

    static Option<byte[]> SendAndWaitForReplyNow(Device device, byte[] report, TimeSpan timeout)
    {
        if (!device.SetFeature(report)) throw new Exception("SetFeature failed.");

        var watch = Stopwatch.StartNew();
        do
        {
            var reply = device.GetFeature().IfNone(() => throw new Exception("GetFeature failed."));
            if (reply.Length == Command.ReportSize && reply[1] == report[1] && reply[2] != RETVAL.IN_RROGRESS)
                return reply;
            Thread.Sleep(1);
        } while (watch.Elapsed < timeout);

        logger.Error("No reply to command {command}.", report[1]);
        return None;
    }

    /// <summary>
    /// Sends a command struct and reads the whole reply report as R.
    /// </summary>
    internal static Option<R> Query<T, R>(Device device, T command) where T : struct where R : struct =>
        Command.Of(command)
            .Bind(c => SendAndWaitForReply(device, c, replyTimeout))
            .Bind(r => r.ToStructure2<R>());

    internal static Option<TPadResponseData> SendAndWaitForCommandResponse<T>(Device device, T command) where T : struct =>
        Query<T, TPadResponseData>(device, command);

    /// <summary>
    /// Sends a command and gives the pad's result as an Error; GENERAL_FAILURE when no reply came.
    /// </summary>
    internal static Sig.DeviceAPI.Error SendAndGetError<T>(Device device, T command) where T : struct
    {
        var error = SendAndWaitForCommandResponse(device, command).Map(r => (Sig.DeviceAPI.Error)r.CmdParam).IfNone(Sig.DeviceAPI.Error.GENERAL_FAILURE);
        if (error != Sig.DeviceAPI.Error.SUCCESS) logger.Error("Command {command} failed: {error}.", typeof(T).Name, error);
        return error;
    }

    /// <summary>
    /// Sends a mode change (byte 2 = the mode) and, once the pad has accepted it, waits until the
    /// mode state shows that mode. Gives the reply to the command; None if the mode never shows.
    /// </summary>
    internal static Option<TPadResponseData> SendAndWaitForResponseAndMode(Device device, byte[] changeMode)
    {
        var watch = Stopwatch.StartNew();
        var reply = SendAndWaitForReply(device, changeMode, modeTimeout).Bind(r => r.ToStructure2<TPadResponseData>());
        if (reply.Map(r => r.CmdParam != RETVAL.SUCCESS).IfNone(true)) return reply;

        while (watch.Elapsed < modeTimeout)
        {
            if (GetPadStatus(device).Map(s => s.Mode == changeMode[2]).IfNone(false)) return reply;
            Thread.Sleep(10);
        }

        logger.Error("The pad did not reach mode {mode}.", changeMode[2]);
        return None;
    }

    internal static Option<TPadResponseModeState> GetPadStatus(Device device) =>
        Query<TPadDefaultCommand, TPadResponseModeState>(device, new TPadDefaultCommand { Command = (byte)TPadCommand.GetModeState });

    internal static Option<TPadResponseFreeSpace> GetFreeRAMSpace(Device device) =>
        Query<TPadDefaultCommand, TPadResponseFreeSpace>(device, new TPadDefaultCommand { Command = (byte)TPadCommand.GetFreeRam });

    internal static Option<TPadResponseFreeSpace> GetFreeFileSpace(Device device) =>
        Query<TPadDefaultCommand, TPadResponseFreeSpace>(device, new TPadDefaultCommand { Command = (byte)TPadCommand.FsFreeSpace });
}
