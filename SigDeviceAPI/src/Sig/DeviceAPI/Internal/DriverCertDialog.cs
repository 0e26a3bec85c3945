using LanguageExt;

namespace Sig.DeviceAPI.Internal
{
    /// <summary>
    /// A dialog that shows a developer certificate, asks the user whether to trust it, and returns this result. 
    /// </summary>
    interface DriverCertDialog
    {

        /// <summary>
        /// Shows the dialog. 
        /// </summary>
        /// <returns>The result of the dialog as an <see cref="Error"/> value.</returns>
        Error Show();

    }
}
