/*
 * Translates between the raw integer button values read from the pad, the ButtonKind and
 * HashDialogButton enums, and the byte codes sent back to the device. Unknown input gives None, or
 * an error for the hash dialog conversion.
 */
using Sig.DeviceCom;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

internal static class ButtonState
{
    /// <summary>
    /// Two id ranges share meanings: 1, 2 and 3 and also 206, 207 and 208 mean Ok, Repeat and
    /// Cancel. So both 1 and 206 become ButtonKind.Ok, and any id outside the listed values gives
    /// None.
    /// </summary>
    internal static Option<ButtonKind> ToButtonKind(this int buttonId)
    {
        return buttonId switch
        {
            1 => Some(ButtonKind.Ok),
            2 => Some(ButtonKind.Repeat),
            3 => Some(ButtonKind.Cancel),
            200 => Some(ButtonKind.ZoomIn),
            201 => Some(ButtonKind.ZoomOut),
            202 => Some(ButtonKind.Next),
            203 => Some(ButtonKind.Prev),
            204 => Some(ButtonKind.StartSignature),
            205 => Some(ButtonKind.Rotate),
            206 => Some(ButtonKind.Ok),
            207 => Some(ButtonKind.Repeat),
            208 => Some(ButtonKind.Cancel),
            209 => Some(ButtonKind.Rotate90),
            _ => Option<ButtonKind>.None
        };
    }

    /// <summary>
    /// Every kind is encoded in the 200 range, so a round trip is not symmetric. For example, raw 1
    /// becomes Ok, and Ok becomes byte 206, not 1. Values outside the listed kinds give None.
    /// </summary>
    internal static Option<byte> ToD4Button(this ButtonKind buttonKind)
    {
        return buttonKind switch
        {
            ButtonKind.ZoomIn => Some((byte) 200),
            ButtonKind.ZoomOut => Some((byte) 201),
            ButtonKind.Next => Some((byte) 202),
            ButtonKind.Prev => Some((byte) 203),
            ButtonKind.StartSignature => Some((byte) 204),
            ButtonKind.Rotate => Some((byte) 205),
            ButtonKind.Ok => Some((byte) 206),
            ButtonKind.Repeat => Some((byte) 207),
            ButtonKind.Cancel => Some((byte) 208),
            ButtonKind.Rotate90 => Some((byte) 209),
            _ => Option<byte>.None
        };
    }

    /// <summary>
    /// Only 1, 2 and 3 are accepted here; the 206 to 208 values that ToButtonKind accepts give
    /// None.
    /// </summary>
    internal static Option<HashDialogButton> ToHashDialogButton(this int buttonState)
    {
        return buttonState switch
        {
            1 => Some(HashDialogButton.Ok),
            2 => Some(HashDialogButton.Repeat),
            3 => Some(HashDialogButton.Cancel),
            _ => Option<HashDialogButton>.None
        };
    }

    /// <summary>
    /// Any HashDialogButton value not listed, such as one produced by a cast, becomes
    /// Error.GENERAL_FAILURE on the Left side instead of an exception.
    /// </summary>
    internal static Either<Error, ButtonKind> ToButtonKind(this HashDialogButton button)
    {
        return button switch
        {
            HashDialogButton.Ok => Right<Error, ButtonKind>(ButtonKind.Ok),
            HashDialogButton.Repeat => Right<Error, ButtonKind>(ButtonKind.Repeat),
            HashDialogButton.Cancel => Right<Error, ButtonKind>(ButtonKind.Cancel),
            _ => Left<Error, ButtonKind>(Error.GENERAL_FAILURE)
        };
    }
}
