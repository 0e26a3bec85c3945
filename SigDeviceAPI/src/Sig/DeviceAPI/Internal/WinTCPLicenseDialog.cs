/*
 * Shows a blocking Windows warning box stating that the TCP/Citrix client is a trial version, and
 * returns an Error result.
 */
using System;
using System.Runtime.InteropServices;

namespace Sig.DeviceAPI.Internal;

internal class WinTCPLicenseDialog : TCPLicenseDialog
{

    [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    internal static extern int MessageBox(int hWnd, String text, String caption, uint type);

    public Error Show()
    {
        var MB_OK = (uint)0x00000000L;
        uint MB_ICONWARNING = 0x00000030;
        uint MB_DEFBUTTON2 = 0x00000100;

        // The box has a single OK button and no parent window.
        var result = MessageBox(0, "Warning : \nYou are using TCP / Citrix Client as Trial Version",
            "PriraVo Pad", MB_OK | MB_ICONWARNING | MB_DEFBUTTON2);

        // Only a Win32 IDCANCEL (2) result becomes a cancellation; any other result is success.
        return result == 2 ? Error.UserHasCancelledOperation : Error.SUCCESS;
    }
}
