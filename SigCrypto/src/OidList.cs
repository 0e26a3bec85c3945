/*
 * Central table of dotted-decimal object identifiers used across the signing code. It holds a
 * private arc for document, biometric, notary, device and driver attributes, plus the standard
 * PKCS#9 messageDigest, NIST hash, PKCS#1 RSA-signature, PKCS#7 data and timestamped-data
 * identifiers. Each string constant is compile-time text. The static Oid fields below wrap many of
 * them for APIs that take an Oid, so the string and Oid forms of one identifier always agree.
 */
namespace Sig.Crypto {

    using System.Security.Cryptography;

    /// <summary>
    /// Constants are grouped by numbered section; the section number in each comment matches the
    /// arc component after the private prefix, so 4.2 is arc 100.2.
    /// </summary>
    public static class OidList {

        // --------------------------------------------------------------------
        // 4 
        // --------------------------------------------------------------------

        // 4.1 atomic
        public const string DOT_PRIRAVO_DOC_CONTENT_DIGEST = "1.3.6.1.4.1.52574.100.0";
        /// <summary>
        /// Sibling of the content-digest identifier under the same atomic arc 100.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_BIOKEY = "1.3.6.1.4.1.52574.100.1";
        // 4.2 biometric data
        public const string DOT_PRIRAVO_DOC_BIODATA = "1.3.6.1.4.1.52574.100.2";
        /// <summary>
        /// Children of the biometric-data arc 100.2 appear out of numeric order: text is .1, the
        /// buffer is .2, blocks is .3 and the zipped text is .4.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_BIODATA_TEXT = "1.3.6.1.4.1.52574.100.2.1"; // original
        /// <summary>
        /// Arc 100.2.3, numerically after the buffer entry below.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_BIODATA_BLOCKS = "1.3.6.1.4.1.52574.100.2.3";
        /// <summary>
        /// Arc 100.2.2, numerically before the blocks entry above.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_BIODATA_SEAL7_BUFFER = "1.3.6.1.4.1.52574.100.2.2";
        /// <summary>
        /// Arc 100.2.4, the highest child of the biometric-data arc.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_BIODATA_TEXT_ZIPPED = "1.3.6.1.4.1.52574.100.2.4";
        // 4.3 notary
        public const string DOT_PRIRAVO_DOC_NOTARY = "1.3.6.1.4.1.52574.100.3";
        // new OID 4.3.1
        public const string DOT_PRIRAVO_DOC_NOTARY_CERT = "1.3.6.1.4.1.52574.100.3.1";
        // new OID 4.3.2
        public const string DOT_PRIRAVO_DOC_NOTARY_KEY = "1.3.6.1.4.1.52574.100.3.2";
        // new OID 4.3.3
        public const string DOT_PRIRAVO_DOC_NOTARY_INFO = "1.3.6.1.4.1.52574.100.3.3";

        // 4.4 device
        public const string DOT_PRIRAVO_DOC_DEVICE = "1.3.6.1.4.1.52574.100.4";
        /// <summary>
        /// Device children are numbered .1 to .5 under the device arc 100.4, in the order listed.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_DEVICE_OPENSTATE = "1.3.6.1.4.1.52574.100.4.1";
        /// <summary>
        /// Arc 100.4.2 under the device arc.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_DEVICE_TIME = "1.3.6.1.4.1.52574.100.4.2";
        /// <summary>
        /// Arc 100.4.3 under the device arc.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_DEVICE_NAME = "1.3.6.1.4.1.52574.100.4.3";
        /// <summary>
        /// Arc 100.4.4 under the device arc.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_DEVICE_SERIALNUMBER = "1.3.6.1.4.1.52574.100.4.4";
        /// <summary>
        /// Arc 100.4.5, the last device child.
        /// </summary>
        public const string DOT_PRIRAVO_DOC_DEVICE_FIRMWAREVERSION = "1.3.6.1.4.1.52574.100.4.5";

        // 5 driver
        public const string DOT_PRIRAVO_DOC_DRIVER_CERTIFICATE = "1.3.6.1.4.1.52574.100.5.1";

        // PKCS#9
        public const string MessageDigest = "1.2.840.113549.1.9.4";

        // https://csrc.nist.gov/projects/computer-security-objects-register/algorithm-registration-sha256 
        public const string DOT_NISTALGO_HASHALGS_SHA256 = "2.16.840.1.101.3.4.2.1";
        /// <summary>
        /// The SHA-2 hash OIDs differ only in the last arc: SHA-256 is .1, SHA-384 is .2 and
        /// SHA-512 is .3. HashAlgorithmNameToOid and OidToHashAlgorithmName both translate through
        /// these three constants.
        /// </summary>
        public const string DOT_NISTALGO_HASHALGS_SHA384 = "2.16.840.1.101.3.4.2.2";
        /// <summary>
        /// Arc .3 of the NIST hash-algorithm branch.
        /// </summary>
        public const string DOT_NISTALGO_HASHALGS_SHA512 = "2.16.840.1.101.3.4.2.3";

        /// <summary>
        /// These are PKCS#1 signature-algorithm identifiers that pair RSA with SHA-256, SHA-384 and
        /// SHA-512 (arcs .11, .12 and .13). They have no Oid wrapper below.
        /// </summary>
        public const string DOT_PKCS_1_SHA256_WITH_RSA_ENCRYPTION = "1.2.840.113549.1.1.11";
        /// <summary>
        /// Arc .12 of the PKCS#1 branch.
        /// </summary>
        public const string DOT_PKCS_1_SHA384_WITH_RSA_ENCRYPTION = "1.2.840.113549.1.1.12";
        /// <summary>
        /// Arc .13 of the PKCS#1 branch.
        /// </summary>
        public const string DOT_PKCS_1_SHA512_WITH_RSA_ENCRYPTION = "1.2.840.113549.1.1.13";
        /// <summary>
        /// PKCS#7 id-data is the content type for plain data inside CMS.
        /// </summary>
        public const string DOT_PKCS_7_ID_DATA = "1.2.840.113549.1.7.1";

        // PKCS
        public const string DOT_PKCS_9_TIMESTAMPED_DATA = "1.2.840.113549.1.9.16.1.31";

        // --------------------------------------------------------------------
        // atomic
        // --------------------------------------------------------------------
        public static Oid PRIRAVO_DOC_CONTENT_DIGEST = new Oid(OidList.DOT_PRIRAVO_DOC_CONTENT_DIGEST);
        /// <summary>
        /// The Oid wrappers start here; each is built from the matching string constant when the
        /// class is first used.
        /// </summary>
        public static Oid PRIRAVO_DOC_BIOKEY = new Oid(OidList.DOT_PRIRAVO_DOC_BIOKEY);

        /// <summary>
        /// The biometric parent arc has no wrapper; only its four children do.
        /// </summary>
        public static Oid PRIRAVO_DOC_BIODATA_TEXT = new Oid(OidList.DOT_PRIRAVO_DOC_BIODATA_TEXT);
        /// <summary>
        /// Wraps arc 100.2.3.
        /// </summary>
        public static Oid PRIRAVO_DOC_BIODATA_BLOCKS = new Oid(OidList.DOT_PRIRAVO_DOC_BIODATA_BLOCKS);
        /// <summary>
        /// Wraps arc 100.2.2.
        /// </summary>
        public static Oid PRIRAVO_DOC_BIODATA_SEAL7_BUFFER = new Oid(OidList.DOT_PRIRAVO_DOC_BIODATA_SEAL7_BUFFER);
        /// <summary>
        /// Wraps arc 100.2.4.
        /// </summary>
        public static Oid PRIRAVO_DOC_BIODATA_TEXT_ZIPPED = new Oid(OidList.DOT_PRIRAVO_DOC_BIODATA_TEXT_ZIPPED);

        /// <summary>
        /// The notary parent arc has no wrapper; only its three children do.
        /// </summary>
        public static Oid PRIRAVO_DOC_NOTARY_CERT = new Oid(OidList.DOT_PRIRAVO_DOC_NOTARY_CERT);
        /// <summary>
        /// Wraps arc 100.3.2.
        /// </summary>
        public static Oid PRIRAVO_DOC_NOTARY_KEY = new Oid(OidList.DOT_PRIRAVO_DOC_NOTARY_KEY);
        /// <summary>
        /// Wraps arc 100.3.3.
        /// </summary>
        public static Oid PRIRAVO_DOC_NOTARY_INFO = new Oid(OidList.DOT_PRIRAVO_DOC_NOTARY_INFO);

        /// <summary>
        /// From here the wrapper names carry a doubled prefix but still wrap the single-prefix
        /// string constants.
        /// </summary>
        public static Oid PRIRAVO_PRIRAVO_DOC_DEVICE = new Oid(OidList.DOT_PRIRAVO_DOC_DEVICE);
        /// <summary>
        /// Wraps arc 100.4.1.
        /// </summary>
        public static Oid PRIRAVO_PRIRAVO_DOC_DEVICE_OPENSTATE = new Oid(OidList.DOT_PRIRAVO_DOC_DEVICE_OPENSTATE);
        /// <summary>
        /// Wraps arc 100.4.2.
        /// </summary>
        public static Oid PRIRAVO_PRIRAVO_DOC_DEVICE_TIME = new Oid(OidList.DOT_PRIRAVO_DOC_DEVICE_TIME);
        /// <summary>
        /// Wraps arc 100.4.3.
        /// </summary>
        public static Oid PRIRAVO_PRIRAVO_DOC_DEVICE_NAME = new Oid(OidList.DOT_PRIRAVO_DOC_DEVICE_NAME);
        /// <summary>
        /// Wraps arc 100.4.4.
        /// </summary>
        public static Oid PRIRAVO_PRIRAVO_DOC_DEVICE_SERIALNUMBER = new Oid(OidList.DOT_PRIRAVO_DOC_DEVICE_SERIALNUMBER);
        /// <summary>
        /// Wraps arc 100.4.5.
        /// </summary>
        public static Oid PRIRAVO_PRIRAVO_DOC_DEVICE_FIRMWAREVERSION = new Oid(OidList.DOT_PRIRAVO_DOC_DEVICE_FIRMWAREVERSION);

        /// <summary>
        /// Wraps the driver-certificate arc 100.5.1; the driver section has no parent constant.
        /// </summary>
        public static Oid PRIRAVO_PRIRAVO_DOC_DRIVER_CERTIFICATE = new Oid(OidList.DOT_PRIRAVO_DOC_DRIVER_CERTIFICATE);

        /// <summary>
        /// Oid forms of the three NIST hash identifiers.
        /// </summary>
        public static Oid NISTALGO_HASHALGS_SHA256 = new Oid(OidList.DOT_NISTALGO_HASHALGS_SHA256);
        /// <summary>
        /// Wraps the SHA-384 hash OID.
        /// </summary>
        public static Oid NISTALGO_HASHALGS_SHA384 = new Oid(OidList.DOT_NISTALGO_HASHALGS_SHA384);
        /// <summary>
        /// Wraps the SHA-512 hash OID.
        /// </summary>
        public static Oid NISTALGO_HASHALGS_SHA512 = new Oid(OidList.DOT_NISTALGO_HASHALGS_SHA512);

        /// <summary>
        /// Oid form of PKCS#7 id-data.
        /// </summary>
        public static Oid RSADSI_PKCS_PKCS_7_ID_DATA = new Oid(OidList.DOT_PKCS_7_ID_DATA);

        /// <summary>
        /// Oid form of the timestamped-data content type.
        /// </summary>
        public static Oid PKCS_9_TIMESTAMPED_DATA = new Oid(OidList.DOT_PKCS_9_TIMESTAMPED_DATA);

    }

}
