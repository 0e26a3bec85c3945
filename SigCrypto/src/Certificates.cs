using System.Linq;
using System.Security.Cryptography.X509Certificates;
using NLog;

namespace Sig.Crypto
{
    /// <summary>
    /// Certificate chain verification: a certificate is trusted when a chain leads from it to a
    /// root in the trusted-root store of the user or the machine.
    /// </summary>
    internal static class Certificates
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        private const X509ChainStatusFlags unknownRevocation = X509ChainStatusFlags.RevocationStatusUnknown | X509ChainStatusFlags.OfflineRevocation;

        /// <summary>
        /// extraCertificates (e.g. those carried in a CMS) may serve as intermediates; they do not
        /// make a root trusted. A revocation status that cannot be found counts as no error.
        /// </summary>
        internal static bool Verify(X509Certificate2 certificate, X509Certificate2Collection extraCertificates)
        {
            using var chain = new X509Chain();
            chain.ChainPolicy.ExtraStore.AddRange(extraCertificates);
            // Checked here rather than by VerificationFlags, which Mono's chain does not honour.
            if (chain.Build(certificate) || chain.ChainStatus.All(status => (status.Status & ~unknownRevocation) == 0)) return true;
            foreach (var status in chain.ChainStatus)
            {
                logger.Warn($"{certificate.Subject}: {status.Status} {status.StatusInformation}");
            }
            return false;
        }
    }
}
