/*
 * Contract exposing certificate fields as plain strings, plus certificate bytes, signature bytes
 * and the byte sequence to hash.
 */
using System.Collections.Generic;

namespace Sig.Driver.Crypto;

internal interface DriverCertParser
{
    string ApplicationName { get; }
    string CompanyName { get; }
    string CompanyAddress { get; }
    string CompanyEmail { get; }
    string AllowedDevices { get; }
    string ExpiryDate { get; }

    byte[] Certificate { get; }
    byte[] Signature { get; }
    IEnumerable<byte> DataForHash { get; }
}
