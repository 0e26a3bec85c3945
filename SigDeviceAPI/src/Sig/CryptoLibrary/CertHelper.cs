/*
 * Supplies the certificates and RSA keys this library needs: a public certificate for encrypting
 * biodata, a root certificate loaded from an embedded PFX, and per-device certificates signed by
 * that root with fresh 4096-bit RSA keys. GetDerivedCert looks for the device certificate in the
 * in-memory dictionary first, then in a PFX file in the user's profile folder, then in the X509
 * "My" store. If none is found, it creates one and stores it: on macOS in memory and in the file,
 * elsewhere in the X509 store, falling back to memory and file if that fails. Store location and
 * key storage flags depend on the OS and on whether the process is user-interactive.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using LanguageExt;
using static LanguageExt.Prelude;

namespace Sig.CryptoLibrary;

internal static class CertHelper
{
    /// <summary>
    /// Password used for every PFX export and import in this class: store copies, files in the
    /// profile folder and re-imports into the X509 store.
    /// </summary>
    private const string hardcodedPasswordForP12Storage = "hardcoded";
    
    // ReSharper disable once InconsistentNaming
    private static int RSAKeySize => 4096;
    
    internal static RSAEncryptionPadding RSAEncPadding => RSAEncryptionPadding.Pkcs1;
    
    // ReSharper disable once InconsistentNaming
    private static RSASignaturePadding RSASigPadding => RSASignaturePadding.Pkcs1;
    
    // ReSharper disable once InconsistentNaming
    private static HashAlgorithmName HashAlgorithm => HashAlgorithmName.SHA256;

    private static bool IsWin()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }

    private static bool IsUserInteractive => Environment.UserInteractive;

    private static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Evaluated once when the type initializes and used only in log messages; the flag and
    /// location properties below re-read Environment.UserInteractive on each access.
    /// </summary>
    private static readonly string certificateStorestr = IsUserInteractive ? "User certificate Store" : "Local Machine certificate store";

    /// <summary>
    /// Exportable is always set, because RetrieveCertFromStore and AddCertToStore re-export
    /// certificates to PFX to copy them. On Windows the key set follows interactivity; elsewhere
    /// DefaultKeySet adds nothing.
    /// </summary>
    private static X509KeyStorageFlags keyStorageFlags =>
        X509KeyStorageFlags.Exportable |
        (IsWin() ? GetWinStorageFlags() : X509KeyStorageFlags.DefaultKeySet);

    private static StoreLocation winstoreLocation =>
        IsUserInteractive ? StoreLocation.CurrentUser : StoreLocation.LocalMachine;

    private static X509KeyStorageFlags GetWinStorageFlags()
    {
        var isuserprotected = IsUserInteractive ? X509KeyStorageFlags.UserKeySet : X509KeyStorageFlags.MachineKeySet;
        logger.Debug("The Certificate is saved to "+certificateStorestr);
        // Keys are not persisted here, so a loaded PFX leaves no key container behind; only
        // AddCertToStore persists the key of the certificate that the store keeps.
        return isuserprotected;
    }

    private static bool isMacOs
    {
        get { return RuntimeInformation.IsOSPlatform(OSPlatform.OSX); }
    }

    /// <summary>
    /// Outside Windows this is always CurrentUser, whatever IsUserInteractive says.
    /// </summary>
    private static StoreLocation storeLocation =>  IsWin() ? winstoreLocation : StoreLocation.CurrentUser;

    /// <summary>
    /// Hidden folder in the user profile; StoreInUserHome creates it on demand before writing.
    /// </summary>
    private static string GetCertHome()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".priravo");
    }

    private static string GetPathToLocalBioCryptCert(string assemblyPath)
    {
        var path = Path.GetDirectoryName(assemblyPath);
        // When the assembly path has no directory part, GetDirectoryName yields null and the bare
        // name is resolved against the current working directory.
        return path != null ? Path.Combine(path, "public1.cer") : "public1.cer";
    }

    private static string GetPathToLocalBioCryptCert()
    {
        // We use the Assembly and not the DLL names because the DLL names are subject
        // to manipulation, while the Assembly is a .NET construct.
        var assemblyPath = Assembly.GetExecutingAssembly().Location;
        logger.Debug("Path of executing assemby is "+assemblyPath);
        return GetPathToLocalBioCryptCert(assemblyPath);
    }

    /// <summary>
    /// Returns null when the file is missing, cannot be parsed, or carries no RSA public key, so
    /// GetBioCryptCert falls back to the embedded resource.
    /// </summary>
    private static X509Certificate2 ReadLocalBioCryptCert()
    {
        var path = GetPathToLocalBioCryptCert();
        logger.Debug("Probing for {path}", path);
        
        if (!File.Exists(path)) return null;
        try
        {
            X509Certificate2 cert = new X509Certificate2(path);
            if (cert.GetRSAPublicKey() != null) return cert;
            logger.Error("This certificate has no public RSA key.");
            return null;
        }
        catch (Exception e)
        {
            logger.Error(e, "Failed reading this certificate.");
            return null;
        }
    }

    /// <summary>
    /// A readable local file next to the assembly takes precedence over the embedded resource. The
    /// embedded copy is not checked for an RSA key.
    /// </summary>
    internal static X509Certificate2 GetBioCryptCert()
    {
        var cert = ReadLocalBioCryptCert();
        if (cert != null)
        {
            logger.Warn("Biodata encryption is done with");
            return cert;
        }

        // A missing resource gives null here rather than an exception; a resource that is not a
        // byte array makes the cast throw, which the try below does not cover.
        object? certificate = GetResourceManager().GetObject("public1");
        if (certificate == null) {
            logger.Error("Could not get a certificate.");
            return null;
        }
        try 
        { 
            return new X509Certificate2((byte[]) certificate); 
        }
        catch (Exception e) 
        {
            logger.Error(e, "Failed reading this certificate.");
            return null;
        } 
    }

    /// <summary>
    /// The certificate is disposed when the method returns, so only its string form escapes.
    /// </summary>
    internal static Option<string> GetNotaryInfo()
    {
        using X509Certificate2 bioCryptCert = GetBioCryptCert();
        return Optional(bioCryptCert?.ToString());
    }

    /// <summary>
    /// GetRSAPublicKey returns a separate RSA object, which stays usable after the certificate is
    /// disposed; the caller owns it.
    /// </summary>
    internal static Option<RSA> GetNotaryKey()
    {
        using X509Certificate2 bioCryptCert = GetBioCryptCert();
        return Optional(bioCryptCert?.GetRSAPublicKey());
    }

    internal static Option<byte[]> GetPublicNotaryKey()
    {
        return
            from rsa in GetNotaryKey()
            from exported in ExportRsaPublicKey(rsa)
            select exported;
    }

    /// <summary>
    /// Produces the ASN.1 encoding of the PKCS#1 RSAPublicKey structure (modulus and exponent only,
    /// not SubjectPublicKeyInfo). Any exception during conversion or encoding becomes None.
    /// </summary>
    internal static Option<byte[]> ExportRsaPublicKey(RSA rsa)
    {
        return Try(() =>
        {
            var keyparams = Org.BouncyCastle.Security.DotNetUtilities.GetRsaPublicKey(rsa);
            var rsaKeyInfo = new Org.BouncyCastle.Asn1.X509.RsaPublicKeyStructure(
                keyparams.Modulus,
                keyparams.Exponent);
            return rsaKeyInfo.GetEncoded();
        })
            .Match(Some, (Exception _) => None);
    }

    /// <summary>
    /// Needs both the passphrase string and the PFX bytes from resources; if either is missing, the
    /// result is null and CreateDerivedCert cannot sign.
    /// </summary>
    internal static X509Certificate2 GetRootCert()
    {
        var pleaseSignNow = Sig.DeviceAPI.Internal.Properties.Resources.ResourceManager.GetString("PleaseSignNow");
        if (null == pleaseSignNow) return null;
        var data = (byte[])GetResourceManager().GetObject("europe");
        return null != data ? GetX509Cert(data, pleaseSignNow) : null;
    }

    /**
     * This function instantiates a certificate given the binary Data and the pass phrase.
     */
    private static X509Certificate2 GetX509Cert(byte[] data, string pleaseSignNow)
    {
        // The root is imported with keyStorageFlags, so its private key is available to
        // CertificateRequest.Create as the issuer key.
        try
        {
            logger.Debug("Instantiating new X509Certificate2 certificate in "+certificateStorestr);
            return new X509Certificate2(data, pleaseSignNow, keyStorageFlags);
        }
        catch (Exception)
        {
            logger.Error("Failed to Instantiate X509Certificate2");
            return null;
        }
    }

    private static System.Resources.ResourceManager GetResourceManager()
    {
        return Sig.DeviceAPI.Internal.Properties.Resources.ResourceManager;
    }

    internal static X509Certificate2 GetPublicRootForLicense()
    {
        object? certificate = GetResourceManager().GetObject("PublicRoot");
        if (certificate == null) {
            logger.Error("Could not get the certificate with thumbprint A1738E25222F660C9342352FAD8C53B8ABF19D4D.");
            return null;
        }
        try {
            return new X509Certificate2((byte[]) certificate);
        }
        catch (Exception ex) {
            logger.Error(ex);
            return null;
        }
    }
    
    /// <summary>
    /// Keyed by subject name; filled only by StoreInMemory and consulted first by RetrieveCert, so
    /// entries live for the process lifetime.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, X509Certificate2> memStore = new();
    
    /// <summary>
    /// Machine and user names are part of the name, so the same pad serial yields a separate
    /// certificate per machine and account. For serial "123" the name starts "CN=Pad S/N 123 PC-ID
    /// " and continues with the machine name, " of ", the user name and a fixed suffix.
    /// </summary>
    internal static string SubjectNameFromSerialNumber(string serialNumber)
    {
        return "CN=Pad S/N "+serialNumber+" PC-ID "+Environment.MachineName+" of "+Environment.UserName + " PriraVo GmbH";
    }

    /// <summary>
    /// Any failure (missing root, key generation, signing, key attachment) is logged and turned
    /// into null, which GetDerivedCert maps to None.
    /// </summary>
    private static X509Certificate2  CreateDerivedCert(string subjectName)
    {
        logger.Debug("Creating a new certificate with subject name: {subjectName}", subjectName);
        using var engarde = GetRootCert();
        if(null == engarde)
        {
            logger.Error("This is a problem.");
            return null;
        }

        try
        {
            using RSA kp = RSA.Create(RSAKeySize);
            using X509Certificate2 cert = CreateSigned(subjectName, kp, engarde);

            // The signed certificate from CreateSigned carries only the public key, so a private
            // key rebuilt from the exported parameters is attached to a copy, and that copy is
            // returned.
            using (RSA rsa = RSA.Create(kp.ExportParameters(true)))
            {
                return cert.CopyWithPrivateKey(rsa);
            }
        }
        catch (Exception e)
        {
            logger.Error(e);
            return null;
        }
    }

    /// <summary>
    /// Apart, so that a runtime without CertificateRequest (Mono) fails inside the caller's try.
    /// </summary>
    private static X509Certificate2 CreateSigned(string subjectName, RSA kp, X509Certificate2 engarde)
    {
        CertificateRequest req = new CertificateRequest(subjectName, kp, HashAlgorithm, RSASigPadding);

        // NotBefore is one day before now, so the NotBefore check in RetrieveCertFromStore passes
        // at once. Every derived certificate gets the one-byte serial number 1. Create throws if
        // the dates fall outside the issuer's validity or if the issuer has no private key.
        return req.Create(
            engarde,
            DateTimeOffset.Now.AddDays(-1),
            DateTimeOffset.Now.AddYears(10),
            new byte[] {1});
    }

    private static string CreateFileNameForSubjectName(string subjectName)
    {
        // Every character outside letters, digits, '.' and '-' becomes '_', then ".p12" is
        // appended at the end. For example "CN=Pad S/N 1" becomes "CN_Pad_S_N_1.p12". Because
        // newlines were already replaced, "$" matches only once.
        return Regex.Replace(Regex.Replace(subjectName,"[^a-zA-Z0-9.-]","_"),"$", ".p12");
    }

    private static string GetUserPathForSubjectName(string subjectName)
    {
        string name = CreateFileNameForSubjectName(subjectName);
        return Path.Combine(GetCertHome(),name);
    }

    /// <summary>
    /// Returns the first certificate whose subject contains subjectName as a substring and that is
    /// currently valid. The result is a fresh PFX round-trip copy with keyStorageFlags, not the
    /// store's own object.
    /// </summary>
    internal static X509Certificate2 RetrieveCertFromStore(string subjectName)
    {
        logger.Info("Attempting to RetrieveCertFromStore located in "+storeLocation);
        using X509Store x509Store = new X509Store(StoreName.My, storeLocation);
        try
        {
            x509Store.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 c in x509Store.Certificates)
            {
                logger.Info("Cert name {name}", c.SubjectName.Name);
                if (!c.SubjectName.Name.Contains(subjectName)) continue;
                // Expired certificates and certificates not yet valid are skipped, so an outdated
                // entry leads GetDerivedCert to create a new certificate.
                if (!(DateTime.Now < c.NotAfter)) continue;
                if (!(c.NotBefore <= DateTime.Now)) continue;
                try
                {
                    // Exporting fails when the private key is missing or not exportable; that
                    // candidate is logged and the loop moves on to the next match.
                    return new X509Certificate2(c.Export(X509ContentType.Pfx,
                            hardcodedPasswordForP12Storage), 
                        hardcodedPasswordForP12Storage, 
                        keyStorageFlags);
                } catch (Exception e)
                {
                    logger.Warn(e);
                }
            }
        }
        catch (Exception exception)
        {
            logger.Error(exception);
        }
        finally
        {
            // Runs whether or not a match was returned; the using declaration disposes the store
            // afterwards as well.
            x509Store.Close();
        }
        logger.Warn("Could not find the certificate with subject name: {subjectName}", subjectName);
        return null;
    }

    internal static X509Certificate2 RetrieveCert(string subjectName)
    {
        
        // The memory entry wins even if a file or store entry for the same name also exists.
        if (memStore.ContainsKey(subjectName))
        {
            logger.Warn("Retrieved this certificate from memory.");
            return memStore[subjectName];
        }

        if (File.Exists(GetUserPathForSubjectName(subjectName)))
        {
            var path = GetUserPathForSubjectName(subjectName);
            logger.Warn("Retrieving this certificate from {path}.", path);
            // Errors reading or decrypting this file are not caught here and propagate to
            // GetDerivedCert's caller.
            return new X509Certificate2(path, hardcodedPasswordForP12Storage, keyStorageFlags);
        } else
        {
            return RetrieveCertFromStore(subjectName);
        }
    }

    private static void StoreInMemory(X509Certificate2 cert)
    {
        logger.Warn("Storing it in memory instead.");
        
        // Dictionary.Add throws ArgumentException if the key is already present.
        memStore.Add(cert.SubjectName.Name, cert);
    }
    
    private static void StoreInUserHome(X509Certificate2 cert)
    {
        try
        {
            // Export errors and file-system errors are only logged, so the certificate may then
            // exist in memory alone.
            var export = cert.Export(X509ContentType.Pfx, hardcodedPasswordForP12Storage);
            Directory.CreateDirectory(GetCertHome());
            string path = GetUserPathForSubjectName(cert.SubjectName.Name);
            logger.Debug("Attempting to store the certficate in  {path} / {cert.SubjectName.Name}", path, cert.SubjectName.Name);
            File.WriteAllBytes(path, export);
        }
        catch (Exception e)
        {
            logger.Error(e);
        }
    }

    private static Unit Store(X509Certificate2 cert)
    {
        // Returns Unit so it can be used as an expression; GetDerivedCert ignores the result.
        return isMacOs ? StoreInMemoryAndUsersHome(cert) : AddCertToStore(cert);
    }
    
    private static Unit AddCertToStore(X509Certificate2 cert)
    {
        try
        {
            logger.Debug("Attempting to add certifcate to store in the location"+ certificateStorestr);
            using (var x509Store =  new X509Store(StoreName.My, storeLocation))
            {
                x509Store.Open(OpenFlags.ReadWrite);
                // The PFX round-trip adds PersistKeySet on Windows, so the private key of the copy
                // that goes into the store is persisted alongside it.
                cert = new X509Certificate2(cert.Export(X509ContentType.Pfx, hardcodedPasswordForP12Storage), hardcodedPasswordForP12Storage,
                    keyStorageFlags | (IsWin() ? X509KeyStorageFlags.PersistKeySet : X509KeyStorageFlags.DefaultKeySet));
                x509Store.Add(cert);
                x509Store.Close();
            }
        }
        catch (Exception e)
        {
            logger.Warn("Exception Generated :" + e);
            // If the re-import above succeeded, the fallback stores that re-imported copy;
            // otherwise it stores the original.
            StoreInMemoryAndUsersHome(cert);
        }

        return unit;
    }

    private static Unit StoreInMemoryAndUsersHome(X509Certificate2 cert)
    {
        StoreInMemory(cert);
        StoreInUserHome(cert);
        return unit;
    }
    

    internal static Option<X509Certificate2> GetDerivedCert(string serialNumber)
    {
        var subjectName = SubjectNameFromSerialNumber(serialNumber);
        var cert = RetrieveCert(subjectName);
        if (null == cert)
        {
            cert = CreateDerivedCert(subjectName);
            if (null != cert)
                Store(cert);
        }
        // A newly created certificate is returned even if storing it failed.
        return Optional(cert);
    }
    
    internal static Option<X509Certificate2> GetDerivedCertPublicPart(string serialNumber)
    {
        return
            from cert in GetDerivedCert(serialNumber)
            from pubpart in GetPublicPart(cert)
            select pubpart;
    }

    internal static Option<X509Certificate2> GetPublicPart(X509Certificate2 cert)
    {
        // Exporting as Cert drops the private key, so the result holds only the public
        // certificate; any failure gives None.
        return Try(() =>
                new X509Certificate2(cert.Export(X509ContentType.Cert)))
            .Match(Some, (Func<Exception, Option<X509Certificate2>>)(_ => None));
    }
     
}
