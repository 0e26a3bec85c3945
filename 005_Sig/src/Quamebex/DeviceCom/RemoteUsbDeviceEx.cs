namespace Sig.DeviceCom
{
    using LanguageExt;
    using LanguageExt.UnsafeValueAccess;

    using Sig.CustomExtensions;

    using static LanguageExt.Prelude;

    internal static class RemoteUsbDeviceEx
    {
        /// <summary>
        /// Optional turns a null report from the bridge into None.
        /// </summary>
        internal static Option<byte[]> GetFeature(this RemotePad device) => Optional(TCPWrapper.GetFeature(device.handle, 0));

        internal static bool SetFeature(this RemotePad device, byte[] message) => TCPWrapper.SetFeature(device, 0, message);

        /// <summary>
        /// Success means more than zero reported by the bridge; the endpoint count is turned into a
        /// mask before the write.
        /// </summary>
        internal static bool WriteFileBuffer(this RemotePad device, byte[] file) => 0 < TCPWrapper.WriteFileBuffer(device, TCPWrapper.GetEndPointCount(device.handle).ToMask(), file);

        internal static bool SendSspMessage(this RemotePad device, byte[] message)
        {
            // The bridge call yields no status here, so this always reports true and failures
            // surface only as exceptions.
            TCPWrapper.SendSspMessage(device, message);
            return true;
        }
    }
}
