/*
 * Declares the interpreted certificate view: allowed devices as a sequence of strings, dates as
 * DateTime values, and expiry, trust and validity as flags.
 */
namespace Sig.DeviceAPI.Internal.Crypto;

internal interface DriverCertificate
{
    String ApplicationName { get; }
    String CompanyName { get; }
    String CompanyAddress { get; }
    String CompanyEmail { get; }
    IEnumerable<String> AllowedDevices { get; }
    Boolean Expired { get; }
    DateTime NotBefore { get; }
    DateTime NotAfter { get; }
    Boolean Trusted { get; }
    Boolean Valid { get; }
}
