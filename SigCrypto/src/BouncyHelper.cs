using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Sig.Crypto
{
    /// <summary>
    /// Conversions from the .NET certificate form to the BouncyCastle one.
    /// </summary>
    internal static class BouncyHelper
    {
        internal static X509Certificate ToBouncyCert(X509Certificate2 certificate) => DotNetUtilities.FromX509Certificate(certificate);
    }
}
