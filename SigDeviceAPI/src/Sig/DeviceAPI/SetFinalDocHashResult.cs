/*
 * Holds the outcome of setting a final document hash and is built only through the two Of
 * factories. One factory records that no button was clicked and sets ButtonKind to Unknown. The
 * other sets ButtonClicked and keeps the given kind. Both carry the error and the signed hash.
 */
using Sig.DeviceAPI.Internal;

namespace Sig.DeviceAPI;

public struct SetFinalDocHashResult
{
    public readonly Error Error;
    public readonly bool ButtonClicked;
    public readonly ButtonKind ButtonKind;
    internal readonly SignatureDevice.SignedDocHash SignedDocHash;

    private SetFinalDocHashResult(
        Error error,
        bool buttonClicked,
        ButtonKind buttonKind,
        SignatureDevice.SignedDocHash signedDocHash)
    {
        Error = error;
        ButtonClicked = buttonClicked;
        ButtonKind = buttonKind;
        SignedDocHash = signedDocHash;
    }

    internal static SetFinalDocHashResult Of(Error error, SignatureDevice.SignedDocHash signedDocHash)
        => new(error, false, ButtonKind.Unknown, signedDocHash);

    internal static SetFinalDocHashResult Of(Error error, ButtonKind buttonKind, SignatureDevice.SignedDocHash signedDocHash)
        => new(error, true, buttonKind, signedDocHash);
}
