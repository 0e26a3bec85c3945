/*
 * Reports pad status, with most properties querying the device's mode state again on every read
 * and mapping a failed read to a fixed value from FailureCode or to an Unknown enum member. The
 * orientation and brightness setters write to the device and log failures rather than raising
 * them.
 */
using System;
using System.Threading;
using LanguageExt;
using NLog;
using Sig.DeviceAPI.Internal.Pad;
using static LanguageExt.Prelude;
using static Sig.DeviceAPI.Internal.Pad.PadClockEx;
using static Sig.DeviceAPI.Internal.Pad.PadDisplay;

namespace Sig.DeviceAPI.Internal;

internal class DeviceStatus : IStatus
{
    private readonly static Logger logger = LogManager.GetCurrentClassLogger();

    private readonly global::Sig.DeviceCom.Device device;

    internal DeviceStatus(global::Sig.DeviceCom.Device devInfo)
    {
        this.device = devInfo;
    }

    /// <summary>
    /// Gives null when the clock read fails.
    /// </summary>
    public DateTime? ClockValue => this.device.ReadClock()
            .MatchUnsafe(x => x, _ => (DateTime?)null, null);

    public DisplayOrientation DisplayOrientation
    {
        get => this.GetOrientation()
            .IfLeft(DisplayOrientation.DEG_UNKNOWN);
        // If the mode state cannot be read, nothing is written, and if the pad already reports the
        // requested rotation, the write is skipped. A failed SetOrientation is only logged, and
        // when the state reports Mode 1 the calling thread then waits one second, even after a
        // failed write.
        set => ModeState.GetState(this.device)
            .Do
            (
                x =>
                {
                    if ((int)value == x.Rotated)
                    {
                        return;
                    }

                    if (Error.SUCCESS != device.SetOrientation(value))
                    {
                        DeviceStatus.logger.Error("Could not set the orientation.");
                    }

                    if (1 == x.Mode)
                    {
                        DeviceStatus.logger.Debug("Sleep for a second.");
                        Thread.Sleep(1000);
                    }
                });
    }

    /// <summary>
    /// Rotated is cast straight to the enum, so a value with no named member passes through
    /// unnamed.
    /// </summary>
    private Either<Error, DisplayOrientation> GetOrientation()
        => ModeState.GetState(this.device)
            .Map(s => (DisplayOrientation)s.Rotated);

    public byte PadLocked => this.GetByte(x => x.PadLocked);

    public byte AdminKeySet => this.GetByte(x => x.AdminKeySet);

    public byte PreDocHashSet => this.GetByte(x => x.PreDocHashSet);

    public byte FinalDocHashSet => this.GetByte(x => x.FinalDocHashSet);

    public byte AesContextSet => this.GetByte(x => x.AesContextSet);

    /// <summary>
    /// Bind lets the selector fail as well as the state read; either failure gives 0xFF, so a field
    /// that really holds 0xFF reads the same as a failure.
    /// </summary>
    private byte GetByte(Func<global::Sig.DeviceCom.TPadResponseModeState, Either<Error, byte>> get)
        => ModeState.GetState(this.device)
            .Bind(get)
            .IfLeft(FailureCode.Byte);

    public DeviceMode Mode => ModeState.GetMode(this.device)
        .Map(x => (DeviceMode)x)
        .IfLeft(DeviceMode.Unknown);

    public byte RsaSignStatus => this.GetByte(x => x.RsaSignStatus);

    public byte BatteryState => this.GetByte(x => x.BatteryState);

    public byte RotationButtonVisible => this.GetByte(x => x.RotationButtonVisible);

    public byte Brightness
    {
        get => this.GetByte(x => x.Brightness);
        set
        {
            // A failure is logged with its error code and not thrown, so the caller gets no signal
            // beyond the log.
            var setResult = PadBrightness.Set(this.device, value);
            if (Error.SUCCESS != setResult)
            {
                DeviceStatus.logger.Error("Could not set the brightness of the device screen: {error}.", setResult);
            }
        }
    }

    public byte OpenState => this.GetByte(x => x.OpenState);

    public byte UserScriptExecutionState => this.GetByte(x => x.UserScriptExecutionState);

    public byte ConfigurationState => this.GetByte(x => x.ConfigurationState);

    public int ErrorFlags => ModeState.GetState(this.device)
        .Map(x => (int)x.ErrorFlags)
        .IfLeft(FailureCode.Int);

    public byte SwitchState => this.GetByte(x => x.SwitchState);

    public byte CustomerLogoNumber => this.GetByte(x => x.CustomerLogoNumber);

    public byte ModeErrorStatus => this.GetByte(x => x.ModeErrorStatus);
}
