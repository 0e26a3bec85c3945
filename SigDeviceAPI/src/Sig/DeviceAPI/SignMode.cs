/*
 * Modes for StartSignatureMode; StandardSign 0, DocumentSign 6 and SimpleDialogSign 14 use the
 * same numbers as DeviceMode.
 */
namespace Sig.DeviceAPI
{
    public enum SignMode {
        StandardSign = 0,
        DocumentSign = 6,
        SimpleDialogSign = 14,
        ColorPad = 15,
        DuraSignMobile = 16
    }
}
