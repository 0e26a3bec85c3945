/*
 * Represents one pad that the remote host's enumeration reported: the host's handle plus the
 * TCPWrapper that found it. Each vendor, product or serial query from the base Pad becomes one
 * request to the host.
 */
using Sig.DeviceCom.Remote;

namespace Sig.DeviceCom
{
    class RemotePad : Pad
    {
        internal readonly uint handle;  // handle is currently a uint! 
        internal TCPWrapper tcpWrapper;

        private RemotePad(uint handle, TCPWrapper tcpWrapper) : base() {
            this.handle = handle;
            this.tcpWrapper = tcpWrapper;
            tWrapper = tcpWrapper;
            
        }
        /// <summary>
        /// This is the only way to build a pad; GetRemoteUsbDevices calls it once for each handle
        /// the host returns.
        /// </summary>
        internal static RemotePad Of(uint handle, TCPWrapper tcpWrapper) {
            return new RemotePad(handle,  tcpWrapper);
        }

        private protected override LanguageExt.Option<int> GetProductId() {
            return tcpWrapper.GetProductID(handle);
        }

        private protected override LanguageExt.Option<string> GetSerialNumber() {
            return tcpWrapper.GetSerialNumber(handle);
        }

        private protected override LanguageExt.Option<int> GetVendorId() {
            return tcpWrapper.GetVendorID(handle);
        }

        /// <summary>
        /// Lets a pad stand wherever a handle is expected, by passing its handle.
        /// </summary>
        public static implicit operator uint(RemotePad x) {
            return x.handle;
        }
    }

}
