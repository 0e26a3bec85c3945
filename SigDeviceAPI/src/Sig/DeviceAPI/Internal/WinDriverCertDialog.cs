/*
 * Shows a blocking Windows warning box asking whether an uncertified application may use the pad,
 * and maps the user's choice to an Error result.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Internal;

internal class WinDriverCertDialog : DriverCertDialog
{

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int MessageBox(int hWnd, String text, String caption, uint type);

    public Error Show()
    {
        uint MB_OKCANCEL = 0x00000001;
        uint MB_ICONWARNING = 0x00000030;
        uint MB_DEFBUTTON2 = 0x00000100;

        // Owner 0 means the box has no parent window; the second button, Cancel, is the default.
        var result = MessageBox(0, "Warning : \nAn uncertified application is trying to use your signature pad.\nPlease press cancel if you are not sure how to proceed.",
            "PriraVo Pad", MB_OKCANCEL | MB_ICONWARNING | MB_DEFBUTTON2);

        // Win32 IDCANCEL (2) means the user cancelled; every other result counts as success.
        return result == 2 ? Error.UserHasCancelledOperation : Error.SUCCESS;
    }
}
