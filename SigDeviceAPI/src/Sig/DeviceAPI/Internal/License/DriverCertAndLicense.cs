/*
 * Keeps a product licence and a driver certificate for the session and decides from them whether
 * signatures must be stamped. LoadProductLicense and LoadDriverCert fill the fields. OnDocuSignOn
 * then runs CheckDriverCert for the device and caches the result, which
 * ShallStampWithPad(SignMode, …) reads in document signing mode. A certificate passes when it is
 * trusted, valid, in date and lists the pad's product name; otherwise the platform decides between
 * refusing and asking through a dialog.
 */
using NLog;
using Sig.DeviceAPI.Internal.Crypto;
using System;
using System.Linq;
using LanguageExt;
using Sig.DeviceCom;

namespace Sig.DeviceAPI.Internal.License
{
    class DriverCertAndLicense
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        DriverCertificate driverCert;
        /// <summary>
        /// Null when no licence has been loaded or the last string could not be decoded; the
        /// licence-based ShallStamp checks treat null as a reason to stamp.
        /// </summary>
        ProductLicenseCheckResult? productLicense;
        /// <summary>
        /// Only OnDocuSignOn sets this, so document signing stamps until a certificate check has
        /// passed.
        /// </summary>
        bool docuSignCertified;

        TCPWrapper tcpWrapper;
        internal void SetTcpWrapperHandle(TCPWrapper twrapper)
        {
            tcpWrapper = twrapper;
        }

        internal Error LoadProductLicense(string productLicense)
        {
            try
            {
                // A string that is not canonical base64 gives null without throwing, so it
                // replaces any earlier licence and still returns SUCCESS; only an exception keeps
                // the previous value.
                this.productLicense = ProductLicense.CheckBase64License(productLicense);
                return Error.SUCCESS;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return Error.GENERAL_FAILURE;
            }
        }

        internal Error LoadDriverCert(string path)
        {

            try
            {
                // The path is stored before parsing, so it is kept even when the certificate then
                // fails to load.
                State.driverCertPath = path;
                driverCert = new DeviceCertImpl(new FileDriverCertParser(path));

                logger.Debug("Driver Certificate Trusted : {n}", driverCert.Trusted);
                logger.Debug("Driver Certificate Validity : {n}", driverCert.Valid);
                logger.Debug("Driver Certificate not after : {n}", driverCert.NotAfter);
                logger.Debug("Driver Certificate not before : {n}", driverCert.NotBefore);
                logger.Debug("Driver Certificate ApplicationName : {n}", driverCert.ApplicationName);
                logger.Debug("Driver Certificate AllowedDevices : {n}", driverCert.AllowedDevices);

                return Error.SUCCESS;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return Error.GENERAL_FAILURE;
            }
        }

        /// <summary>
        /// Stamps when the TCP wrapper reports no registration; SetTcpWrapperHandle must run first,
        /// because tcpWrapper starts out null.
        /// </summary>
        internal bool ShallStampWithTCpCytrix() => !tcpWrapper.GetRegistrationState();
    
        static bool ShallStampWithTCpCytrix(ProductLicenseCheckResult? productLicense) =>
            !productLicense.HasValue ||
            productLicense.Value.IsDemo ||
            !productLicense.Value.IsTCPCytrix;

        internal bool ShallStampWithTabletPC() => ShallStampWithTabletPC(productLicense);

        static bool ShallStampWithTabletPC(ProductLicenseCheckResult? productLicense) =>
            !productLicense.HasValue || productLicense.Value.IsDemo || !productLicense.Value.IsValidTabletPC;

        /// <summary>
        /// True when the product ID has no entry in the map of driver-certificate product names.
        /// </summary>
        internal bool ShallStampWithPad(ProductId productID) => 
            VendorProductIDs.MapPriraVoProductIDToDriverCertProductName().Find(productID).IsNone;

        /// <summary>
        /// Stamps when ShallStampWithPad(ProductId) does, when the product is unknown, without a
        /// valid non-demo product licence, and in document signing when the driver certificate
        /// check of OnDocuSignOn did not pass.
        /// </summary>
        internal bool ShallStampWithPad(SignMode mode, IDeviceProperties deviceProperties) =>
            DeviceProperties.ProductIdOf(deviceProperties).Map(id => ShallStampWithPad((ProductId)id)).IfNone(true) ||
            !productLicense.HasValue || productLicense.Value.IsDemo || !productLicense.Value.IsValid ||
            (mode == SignMode.DocumentSign && !docuSignCertified);

        /// <summary>
        /// Document signing asks for the driver certificate check of the pad's product.
        /// </summary>
        internal Unit OnDocuSignOn(Device device)
        {
            // A device that reports no product ID counts as uncertified.
            docuSignCertified = device.ProductId().Map(id => CheckDriverCert((ProductId)id)).IfNone(false);
            return Unit.Default;
        }

        internal bool CheckDriverCert(ProductId productID)
        {
            logger.Debug("Checking Driver Certificate");

            // None here makes IsGoodDriverCert fail, which leaves only the skip switch or the
            // platform branches below.
            Option<string> connectedDevName = VendorProductIDs.MapPriraVoProductIDToDriverCertProductName().Find(productID);

            // Whether expiry or bad cert or device exceptions continue

            if (IsGoodDriverCert(driverCert, connectedDevName) || SkipDriverCertCheck.Skip)
            {
                logger.Debug("Driver Certificate returned true");
                return true;
            }

            // Reaching this point means the certificate failed and no skip is set; under the NT
            // system account the check simply fails.
            if (Impersonation.IsNtSystem())
            {
                logger.Error("This is an NTSystem, Driver Certificate returned false");
                return false;
            }

            // On Windows the user decides through a dialog, and only a SUCCESS answer passes; any
            // other platform fails.
            if (Impersonation.IsWin())
            {
                logger.Error("This is an Window, showing dialog");
                return new WinDriverCertDialog().Show() == Error.SUCCESS;
            }

            return false;
        }

        /// <summary>
        /// Logs the result with the mapped product name, or null when the product is unmapped, and
        /// returns the private check's result.
        /// </summary>
        internal static bool IsGoodDriverCert(DriverCertificate driverCert, ProductId productId)
        {
            Option<string> connectedDevName = VendorProductIDs.MapPriraVoProductIDToDriverCertProductName().Find(productId);

            bool goodDriverCert = IsGoodDriverCert(driverCert, connectedDevName);
            if (goodDriverCert)
            {
                logger.Debug("The Device {connectedDevName} contains a good DriverXmlCertificate", connectedDevName.AsEnumerable().FirstOrDefault());
                return goodDriverCert;
            }

            logger.Error("The Device {connectedDevName} does not contain a good DriverXmlCertificate", connectedDevName.AsEnumerable().FirstOrDefault());
            return goodDriverCert;
        }

        private static bool IsGoodDriverCert(DriverCertificate driverCert, Option<string> connectedDevName)
        {
            logger.Debug("Checking if this is a Good Certificate");

            if (driverCert == null)
            {
                logger.Error("Device Certificate returned null");
            }

            // The && order guards the later terms: a null certificate or an unmapped product stops
            // the check before any property is read. Both date bounds are strict, so a NotBefore
            // equal to the current time fails.
            bool ret =
                null != driverCert &&
                true == connectedDevName.IsSome &&
                driverCert.Trusted &&
                driverCert.Valid &&
                connectedDevName.Map(
                    (name => driverCert.AllowedDevices.Contains(name))).IfNone(false) &&
                            driverCert.NotBefore < DateTime.Now &&
                            DateTime.Now < driverCert.NotAfter;

            logger.Error("returned {n}", ret.ToString());
            return ret;
        }
    }

}
