/*
 * Contract for a certificate's typed view: allowed devices as a sequence, validity dates, and
 * expired, trusted and valid flags.
 */
using System;
using System.Collections.Generic;

namespace Sig.Driver.Crypto;

internal interface DriverCertificate
{
    string ApplicationName { get; }
    string CompanyName { get; }
    string CompanyAddress { get; }
    string CompanyEmail { get; }
    IEnumerable<string> AllowedDevices { get; }
    bool Expired { get; }
    DateTime NotBefore { get; }
    DateTime NotAfter { get; }
    bool Trusted { get; }
    bool Valid { get; }
}
