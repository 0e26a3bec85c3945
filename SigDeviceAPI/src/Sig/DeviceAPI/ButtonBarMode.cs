/*
 * Button bar layouts; DocView 5 and DocSign 6 use the same numbers as DeviceMode.DocumentView and
 * DocumentSign.
 */
namespace Sig.DeviceAPI
{
    public enum ButtonBarMode
    {
        Signature = 0,
        DocView = 5,
        DocSign = 6
    }
}
