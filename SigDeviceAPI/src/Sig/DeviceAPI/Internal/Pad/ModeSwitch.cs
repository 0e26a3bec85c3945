/*
 * Switches the pad between named modes by calling ToMode with a target mode and a parameter. The
 * parameter is 1 for configuration with background and 0 for every other mode. CanBeSkipped allows
 * a switch to be skipped when the device already reports the target mode, except for Unknown and
 * Signature, which always go through.
 */
using System;
using System.Linq;
using NLog;
using static Sig.DeviceCom.HidCommander;
using static Sig.DeviceAPI.Error;
using LanguageExt;
using Sig.DeviceCom;
using static Sig.DeviceCom.DeviceEx;
using static Sig.DeviceAPI.Internal.Pad.ConfigMode;
using static Sig.DeviceAPI.Internal.Pad.ModeState;
using static Sig.DeviceCom.PadMode;
using static LanguageExt.Prelude;
using MG = Sig.DeviceCom.PadMode;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class ModeSwitch
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        internal static Error ToCustomerLogo(this Device devInfo)
        {
            return ToMode(devInfo, CustomerLogo, 0); 
        }

        internal static Error ToConfiguration(this Device devInfo)
        {
            return ToMode(devInfo, Configuration, 0);
        }

        internal static Error ToConfigurationWithBackground(this Device devInfo)
        {
            return ToMode(devInfo, Configuration, (byte)1);
        }
        
        internal static Error ToSignature(this Device devInfo)
        {
            return ToMode(devInfo, Signature, 0);
        }

        internal static Error ToSignatureBmpPrepare(this Device devInfo)
        {
            return ToMode(devInfo, SignatureBmpPrepare, 0);
        }

        internal static Error ToSignatureBmpRun(this Device devInfo)
        {
            return ToMode(devInfo, SignatureBmpRun, 0);
        }

        internal static Error ToSimpleDialog(this Device devInfo)
        {
            return ToMode(devInfo, MG.SimpleDialog, 0);
        }

        /// <summary>
        /// This code path is only reached by specific states.
        /// However, all tess must be executed in signature mode and do not change this state independently.
        /// </summary>
        private static bool CanBeSkipped(Device device, MG mode)
        {
            // Signature appears twice in the array, so only Unknown and Signature count as
            // signature modes.
            bool IsSignatureMode(MG a) => 
                new[] {Unknown, Signature, Signature}.Contains(a);
            
            // A failed mode read counts as not already in the mode, so the switch is not skipped.
            bool IsAlreadyIn(Device d, MG e) => 
                GetModeOpt(d).Map(x => e == x).Match(identity, false);
            
            // Example: a target of Configuration while the device reports Configuration gives
            // true; a target of Signature gives false whatever the device reports.
            return !IsSignatureMode(mode) && IsAlreadyIn(device, mode);
        }
    }
}
