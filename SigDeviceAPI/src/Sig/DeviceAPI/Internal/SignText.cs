/*
 * Pairs a sign text with its font size; instances come only from Of.
 */
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

internal struct SignText
{
    internal readonly string text;
    internal readonly int fontSize;

    private SignText(string text, int fontSize)
    {
        this.text = text;
        this.fontSize = fontSize;
    }

    /// <summary>
    /// A null or empty text gives None. The font size is not checked.
    /// </summary>
    internal static Option<SignText> Of(string text, int fontSize)
    {
        if (string.IsNullOrEmpty(text))
            return None;

        return Some(new SignText(text, fontSize));
    }
}
