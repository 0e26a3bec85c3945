/*
 * Builds the simple-dialog commands. All of them share the SimpleDialog command code and pick
 * their action by a one-character subcommand: 'c' fills, 'u' updates, 't' writes text, 'F' selects
 * a font and 'i' places an image. Colours pass through ToRgb565 before sending. Every command
 * except GetPenEvents goes through SendAndGetError, so it returns the pad's result code, or
 * GENERAL_FAILURE when no reply comes in time.
 */
using LanguageExt;
using SkiaSharp;
using Sig.CustomExtensions;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.Pad
{
    static partial class SimpleDialog
    {
        /// <summary>
        /// Without a colour the screen is filled grey.
        /// </summary>
        internal static Error FillScreen(Device device, Option<SKColor> color, SelectBufClearOption buffers) =>
            HidCommander.SendAndGetError(device, new TPadCommandSimpleDialogfillscreen
                { Command = (byte)TPadCommand.SimpleDialog, SubCommand = (byte)'c', colour = ToRgb565(color.IfNone(SKColors.Gray)), Selectbuffer = (byte)buffers });

        /// <summary>
        /// The CopyBufOption value travels in the Parameter byte of subcommand 'u'.
        /// </summary>
        internal static Error UpdateDisplay(Device device, CopyBufOption buffers) =>
            HidCommander.SendAndGetError(device, new TPadCommandSimpleDialogUpdateDisplay
                { Command = (byte)TPadCommand.SimpleDialog, SubCommand = (byte)'u', Parameter = (byte)buffers });

        /// <summary>
        /// The text goes in the ResourceName field, converted by ToAscii and limited by
        /// MAX_ALLOWED_DLG_TEXT_LENGTH. The foreground and background colours are sent separately.
        /// </summary>
        internal static Error CreateText(Device device, string text, ushort x, ushort y, SKColor color, SKColor background) =>
            HidCommander.SendAndGetError(device, new TPadCommandSimpleDialogCreatetext
            {
                Command = (byte)TPadCommand.SimpleDialog, SubCommand = (byte)'t', Xpos = x, Ypos = y,
                colour = ToRgb565(color), BGMcolour = ToRgb565(background), ResourceName = text.ToAscii(MAX_ALLOWED_DLG_TEXT_LENGTH)
            });

        /// <summary>
        /// Names a font file already stored on the pad. The name is converted by ToAsciiMax20, like
        /// the other file names here.
        /// </summary>
        static Error SelectExistingFontFile(Device device, string fontFile) =>
            HidCommander.SendAndGetError(device, new TPadCommandSimpleDialogSetExistingSOF
                { Command = (byte)TPadCommand.SimpleDialog, SubCommand = (byte)'F', ResourceName = fontFile.ToAsciiMax20() });

        /// <summary>
        /// Draws an image file already stored on the pad at x and y, into the frame buffer chosen
        /// by buffer.
        /// </summary>
        static Error LoadExistingImage(Device device, string imageFile, ushort x, ushort y, SelectBuf buffer) =>
            HidCommander.SendAndGetError(device, new TPadCommandSimpleDialogSetExistingImage
            {
                Command = (byte)TPadCommand.SimpleDialog, SubCommand = (byte)'i', Xpos = x, Ypos = y,
                renderFramebuffer = (byte)buffer, ResourceName = imageFile.ToAsciiMax20()
            });

        /// <summary>
        /// The touch events the pad has collected since the last call (mode state 14).
        /// </summary>
        internal static Option<TPadResponseSimpleDialogGetPenState> GetPenEvents(Device device) =>
            HidCommander.SendAndWaitForCommandResponse(device, new TPadDefaultCommand { Command = (byte)TPadCommand.GetModeState, Parameter = (byte)PadMode.SimpleDialog })
                .Bind(SomeIfSuccess)
                .Bind(ParsePenEvents);
    }
}
