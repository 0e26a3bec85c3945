/*
 * Exposes the pad's status fields as properties, each getter issuing its own ModeState.GetState
 * query to the device rather than reading a cached snapshot. When a query fails or returns no
 * state, a getter yields a FailureCode sentinel instead of throwing. Because every read is a
 * separate round trip, reading several properties one after another can mix values from different
 * device states. Orientation and brightness setters send commands through PadDisplay and
 * PadBrightness and log failures rather than raising them.
 */
using System;
using System.Threading;
using Sig.DeviceCom;
using Sig.DeviceAPI;
using NLog;
using Sig.Driver.Pad;


namespace Sig.Driver
{
   internal class DeviceStatus : IStatus
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public DateTime? ClockValue
        {
            get
            {
                // With no device selected the clock is not queried at all and null is returned;
                // otherwise the value comes from PadClock.Query.
                if (DeviceState.USBDeviceInfo == null)
                    return null;
                return PadClock.Query().result;
            }
        }

        public DisplayOrientation DisplayOrientation
        {
            get
            {
                try
                {
                    var (status, state) = ModeState.GetState();
                    // A failed or empty query maps to DEG_UNKNOWN, while the raw Rotated value is
                    // cast straight to the enum without range checks.
                    var orientation = status == Error.SUCCESS && state != null
                       ? (DisplayOrientation)state.Value.Rotated
                       : DisplayOrientation.DEG_UNKNOWN;

                    logger.Debug("Returns {orientation}", orientation);
                    return orientation;
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Caught exception.");
                    // Exceptions return -1 cast to the enum, which lets callers tell a thrown
                    // error apart from a failed query, which gives DEG_UNKNOWN.
                    return (DisplayOrientation)(-1);
                }
            }
            set
            {
                try
                {
                    logger.Debug("Input = {value}", value);

                    // The current state is read first so a rotation already in effect is skipped
                    // and no command is sent.
                    var (status, state) = ModeState.GetState();
                    if (status != Error.SUCCESS || state == null)
                        logger.Debug("Could Not Set Mode. Probaly the Device is not Connected.....");

                    else if((int) value == state.Value.Rotated)
                        logger.Debug("Device is already in that orientation.");

                    else
                    {
                        // Reached only when the query succeeded and the requested value differs
                        // from Rotated; a failed Set is logged but still followed by the wait
                        // below.
                        var statusToRotate = PadDisplay.Set(value);
                        if (statusToRotate != Error.SUCCESS)
                            logger.Error("Could not set the orientation.");
                        // Sleep is needed to respond Device OK
                        if (1 == state.Value.Mode)
                        {
                            // The one-second pause happens only when the mode read before the
                            // rotation equals 1, and it blocks the calling thread.
                            logger.Debug("Sleep for a second.");
                            Thread.Sleep(1000);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // All exceptions are logged and swallowed, so assigning DisplayOrientation
                    // never throws to the caller.
                    logger.Error(ex, "Caught exception.");
                }
            }
        }

        public byte PadLocked {
            get
            {
                var (status, state) = ModeState.GetState();
                // This getter and the similar ones below share one pattern: a fresh GetState call,
                // then either the matching field or FailureCode.Byte when the status is not
                // SUCCESS or the state is null.
                return status == Error.SUCCESS && state != null ? state.Value.PadLocked : FailureCode.Byte;      
            }
        }

        public byte AdminKeySet
        {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.AdminKeySet : FailureCode.Byte;       
            }
        }

        public byte PreDocHashSet {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.PreDocHashSet : FailureCode.Byte;      
            }
        }

        public byte FinalDocHashSet {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.FinalDocHashSet : FailureCode.Byte;
            }    
        }

        public byte AesContextSet {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.AesContextSet : FailureCode.Byte;         
            }
        }

        public DeviceMode Mode {
            get
            {
                var (status, state) = ModeState.GetState();
                // Mode uses its own sentinel, FailureCode.DeviceMode, since a byte sentinel does
                // not fit the enum.
                return status == Error.SUCCESS && state != null ? (DeviceMode)state.Value.Mode : FailureCode.DeviceMode;       
            }
        }

        public byte RsaSignStatus {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.RsaSignStatus : FailureCode.Byte;      
            }
        }

        public byte BatteryState {

            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.BatteryState : FailureCode.Byte; 
            }
        }

        public byte RotationButtonVisible {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.RotationButtonVisible : FailureCode.Byte;  
            }
        }

        public byte Brightness
        {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.Brightness : FailureCode.Byte;    
            }

            set
            {
                // Sent without first checking the device state; a non-SUCCESS status is only
                // logged, and the getter then reports whatever the device holds.
                var status = PadBrightness.Set(value);
                if (status != Error.SUCCESS)
                    logger.Error("Could not set the brightness of the device screen: {error}.", status);
            }
        }

        public byte OpenState {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.OpenState : FailureCode.Byte;      
            }
        }

        public byte UserScriptExecutionState {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.UserScriptExecutionState : FailureCode.Byte;
            }
        }

        public byte ConfigurationState {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.ConfigurationState : FailureCode.Byte;
            }
        }

        public int ErrorFlags {
            get
            {
                var (status, state) = ModeState.GetState();
                // ErrorFlags is widened to int and falls back to FailureCode.Int on failure.
                return status == Error.SUCCESS && state != null ? (int) state.Value.ErrorFlags : FailureCode.Int;    
            }
        }

        public byte SwitchState {

            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.SwitchState : FailureCode.Byte; 
            }
        }

        public byte CustomerLogoNumber {
            
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.CustomerLogoNumber : FailureCode.Byte;      
            }
        }

        public byte ModeErrorStatus {
            get
            {
                var (status, state) = ModeState.GetState();
                return status == Error.SUCCESS && state != null ? state.Value.ModeErrorStatus : FailureCode.Byte;       
            }
        }       
    }
}
