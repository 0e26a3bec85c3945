/*
 * Declares the raw fields read from a driver certificate: text values as strings, plus the
 * certificate bytes, its signature and the bytes to hash.
 */
namespace Sig.DeviceAPI.Internal.Crypto;

internal interface DriverCertParser
{
  String ApplicationName { get; }
  String CompanyName { get; }
  String CompanyAddress { get; }
  String CompanyEmail { get; }
  String AllowedDevices { get; }
  String ExpiryDate { get; }
  Byte[] Certificate { get; }
  Byte[] Signature { get; }
  IEnumerable<Byte> DataForHash { get; }
}
