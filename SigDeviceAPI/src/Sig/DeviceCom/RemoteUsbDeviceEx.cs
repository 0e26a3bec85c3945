namespace Sig.DeviceCom
{
    using LanguageExt;
    using LanguageExt.UnsafeValueAccess;

    using Sig.CustomExtensions;

    using static LanguageExt.Prelude;

    internal static class RemoteUsbDeviceEx
    {
        /// <summary>
        /// None when the bridge gives no report.
        /// </summary>
        internal static Option<byte[]> GetFeature(this RemotePad device) => device.tcpWrapper.GetFeature(device, 0u);

        internal static bool SetFeature(this RemotePad device, byte[] message) => device.tcpWrapper.SetFeature(device, message);

        /// <summary>
        /// The bridge writes the blocks to endpoint 0.
        /// </summary>
        internal static bool WriteFileBuffer(this RemotePad device, byte[] file) => device.tcpWrapper.WriteFileBuffer(device, file);

        internal static bool SendSspMessage(this RemotePad device, byte[] message)
        {
            // The bridge call yields no status here, so this always reports true and failures
            // surface only as exceptions.
            device.tcpWrapper.SendSspMessage(device, message);
            return true;
        }
    }
}
