/*
 * Shows a blocking Windows warning box that asks the user to confirm use of the pad, and maps the
 * answer to an Error code.
 */
using Sig.DeviceAPI;
using System.Runtime.InteropServices;

namespace Sig.Driver
{
    /// <summary>
    /// Plugin untrust app message box
    /// </summary>
    internal class WinDriverCertDialog : DriverCertDialog
    {
        /// <summary>
        /// Win32 MessageBox, called with owner handle 0, so the box has no owner window.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern int MessageBox(int hWnd, string text, string caption, uint type);

        const uint MB_OKCANCEL = 0x00000001;
        const uint MB_ICONWARNING = 0x00000030;
        const uint MB_DEFBUTTON2 = 0x00000100;

        public Error Show()
        {
            var ret = MessageBox(0, "Warning : \nAn uncertified application is trying to use your signature pad." +
                "\nPlease press cancel if you are not sure how to proceed.", "PriraVo Pad", MB_OKCANCEL | MB_ICONWARNING | MB_DEFBUTTON2);

            // MessageBox returns 2 (IDCANCEL) for Cancel or Escape; MB_DEFBUTTON2 makes Cancel the
            // default button. Any other return value, including 0, is treated as success.
            return ret == 2 ? Error.UserHasCancelledOperation : Error.SUCCESS;
        }
    }
}
