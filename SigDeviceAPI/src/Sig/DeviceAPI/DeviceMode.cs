/*
 * Pad operating modes as numeric codes, as reported by IStatus.Mode. The numbers are not
 * contiguous: 8, 9, 11 and 12 have no name, and DocumentSign 6 is listed out of order. Unknown is
 * 15, the same number SignMode uses for ColorPad, so don't cast between these two enums.
 */
namespace Sig.DeviceAPI
{
    public enum DeviceMode
    {
        StandardSign = 0,
        CustomerLogo = 1,
        Calibrate = 2,
        SignBmpPrepare = 3,
        SignBmpRun = 4,
        DocumentView = 5,
        Configuration = 7,
        Dialog = 10,
        SignConfirm = 13,
        DocumentSign = 6,
        SimpleDialogSign = 14,
        Unknown = 15,
    }
}
