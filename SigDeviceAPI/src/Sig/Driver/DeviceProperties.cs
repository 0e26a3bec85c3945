/*
 * Bundles the features, hardware and crypto ID info given at construction. ConfigVar and Status
 * return a new wrapper on every access, and PadOpenState queries ModeState again on every read.
 */
using Sig.DeviceAPI;
using Sig.Driver.Pad;

namespace Sig.Driver
{
    internal class DeviceProperties : IDeviceProperties
    {
        private readonly Features theFeatures;
        private readonly DeviceAPI.Hardware theHardware;
        private readonly string theCryptoIDInfo;

        public IFeatures Features => theFeatures;

        public IHardware Hardware => theHardware;

        public IConfigVariable ConfigVar => new DeviceConfigVariable();

        public IStatus Status => new DeviceStatus();

        /// <summary>
        /// Returns FailureCode.Int (0xFF) if the call did not succeed or gave no state; otherwise
        /// it returns the state's OpenState.
        /// </summary>
        private static int ReturnOpenStateOrFailed(DeviceAPI.Error error, System.Nullable<DeviceCom.TPadResponseModeState> res)
        {
            return (Error.SUCCESS != error || ! res.HasValue) ? FailureCode.Int : res.Value.OpenState;
        }

        /// <summary>
        /// GetState fills retState through its out argument before the helper reads it. Its return
        /// value is cast to DeviceAPI.Error for the success check.
        /// </summary>
        public int PadOpenState =>
            ReturnOpenStateOrFailed((DeviceAPI.Error)ModeState.GetState(out DeviceCom.TPadResponseModeState? retState), retState);

        public string CryptoIDInfo => this.theCryptoIDInfo;

        internal DeviceProperties(Features features, DeviceAPI.Hardware hardware, string cryptoIDInfo)
        {
            this.theFeatures = features; 
            this.theHardware = hardware;
            this.theCryptoIDInfo = cryptoIDInfo;
        }
    }
}
