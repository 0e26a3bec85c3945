using Sig.CustomExtensions;
using Sig.DeviceCom;
using SkiaSharp;

namespace Sig.DeviceAPI.Internal.Pad
{
    /// <summary>
    /// The extended palette of colour pads: switches that apply it from a display line on, and
    /// its colours.
    /// </summary>
    class Palette
    {
        internal static Error SetPalette(Device? device, SelectBuf buffer, int startLine, int endLine, int x0, int x1) =>
            device == null ? Error.DeviceNotConnected : HidCommander.SendAndGetError(device, new TPadCommandSetExtendedPaletteSwitch
            {
                Command = (byte)TPadCommand.ExtendedPalette, SubCommand = (byte)'s', buffer = (byte)buffer, FirstLine = (ushort)startLine,
                paletteId = 1, XstartPosPalette0 = (ushort)x0, XstartPosPalette1 = (ushort)x1, LastLine = (ushort)endLine
            });

        /// <summary>
        /// Up to 12 colours in RGB221, one byte each.
        /// </summary>
        internal static Error UpdatePaletteColors(Device? device, SelectBuf buffer, byte[] rgb221) =>
            device == null ? Error.DeviceNotConnected : HidCommander.SendAndGetError(device, new TPadCommandUpdateExtendedPaletteColors
                { Command = (byte)TPadCommand.ExtendedPalette, SubCommand = (byte)'u', buffer = (byte)buffer, Data = rgb221.ZeroPadding(12) });

        internal static Error DeletePalette(Device? device, SelectBuf buffer, int startLine) =>
            device == null ? Error.DeviceNotConnected : HidCommander.SendAndGetError(device, new TPadCommandDeleteExtendedPaletteSwitch
                { Command = (byte)TPadCommand.ExtendedPalette, SubCommand = (byte)'d', FirstLine = (ushort)startLine, buffer = (byte)buffer });

        /// <summary>
        /// The switch that starts at line 0.
        /// </summary>
        internal static Error DeletePalette(Device? device, SelectBuf buffer) => DeletePalette(device, buffer, 0);
    }
}
