using Sig.CryptoLibrary;
using System.Security.Cryptography.X509Certificates;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal
{
    /// <summary>
    /// A container object for global variables. Each variable shall be accessed synchronously. 
    /// </summary>
    internal static class State
    {
        /// <summary>
        /// Load a xml based DriverCertificate from a path given that way instead of reading it from the samples settings file.
        /// </summary>
        internal static Option<string> driverCertPath = None;
    }
}
