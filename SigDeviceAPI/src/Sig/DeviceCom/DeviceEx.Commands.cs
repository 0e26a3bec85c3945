using Sig.CustomExtensions;
using static System.Math;

namespace Sig.DeviceCom
{
internal static partial class DeviceEx
{
    /// <summary>
    /// Writes the black-and-white background into the frame buffer, 50 bytes per command.
    /// </summary>
    internal static Sig.DeviceAPI.Error SendEncodedPixels(this Device device, byte[] pixels)
    {
        var error = Sig.DeviceAPI.Error.SUCCESS;
        for (var address = 0; address < pixels.Length && error == Sig.DeviceAPI.Error.SUCCESS; address += 50)
        {
            var data = new byte[50];
            var count = Min(50, pixels.Length - address);
            System.Array.Copy(pixels, address, data, 0, count);
            error = HidCommander.SendAndGetError(device, new TPadWriteBitmapDataToFrameBuf
                { Command = (byte)TPadCommand.FrameBufferWrite, Address = (uint)address, NumBytes = (byte)count, WriteMode = 1, Data = data });
        }
        return error;
    }

    /// <summary>
    /// The pad signs with the crypto id of the preliminary hash, so none is given here.
    /// </summary>
    internal static bool SetFinalDocHashNow(this Device device, byte[] hash) =>
        HidCommander.SendAndGetError(device, new TPadSetBufferedOption
            { Command = (byte)TPadCommand.SetFinalDocHash, DataLength = (ushort)hash.Length, DataByteArray = hash.ZeroPadding(58) }) == Sig.DeviceAPI.Error.SUCCESS;

    internal static bool SetDocViewPageNumStr(this Device device, string text) =>
        HidCommander.SendAndGetError(device, new TPadCommandFileDelete
            { Command = (byte)TPadCommand.SetPageString, ResourceName = text.ToAsciiMax20() }) == Sig.DeviceAPI.Error.SUCCESS;
}
}
