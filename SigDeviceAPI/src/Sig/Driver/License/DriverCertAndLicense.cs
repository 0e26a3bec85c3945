/*
 * Holds the loaded driver certificate and the product license result, and answers whether a pad or
 * tablet needs a demo stamp and whether the certificate permits a device. Both Load methods turn
 * exceptions into GENERAL_FAILURE and should run before the checks; until then both fields are
 * null, so stamping is required and the certificate check falls back to the Windows dialog.
 */
using System;
using System.Windows.Forms;
using Sig.CryptoLibrary;
using Sig.DeviceAPI;
using NLog;

namespace Sig.Driver.License
{
    using System.Runtime.InteropServices;
    using Crypto;

    internal class DriverCertAndLicense
    {
        private DriverCertificate driverCert;
        private ProductLicenseCheckResult? productLicense;
        private static readonly NLog.Logger logger = LogManager.GetCurrentClassLogger();

        private bool IsProductCertWithSufficientPermissions(LanguageExt.Option<string> connectedDevName)
        {
            // Every condition must hold: the product must map to a name found in AllowedDevices by
            // exact match, and now must lie strictly between NotBefore and NotAfter.
            return driverCert != null &&
                   connectedDevName.IsSome &&
                   driverCert.Trusted &&
                   driverCert.Valid &&
                   driverCert.AllowedDevices.Contains((string)connectedDevName) &&
                   driverCert.NotBefore < DateTime.Now &&
                   DateTime.Now < driverCert.NotAfter;
        }

        internal Error LoadProductLicense(string productLicense)
        {
            try
            {
                // A license that cannot be decoded or matched is stored as null and SUCCESS is
                // still returned; only exceptions, such as from a null argument, give
                // GENERAL_FAILURE.
                this.productLicense = ProductLicense.CheckBase64License(productLicense);

                return Error.SUCCESS;

            }
            catch (Exception e)
            {
                logger.Error(e);
                return Error.GENERAL_FAILURE;
            }
        }

        internal Error LoadDriverCert(string path)
        {
            try
            {
                // The path is recorded before parsing, so it stays set even if loading fails; on
                // failure the previously loaded certificate is kept.
                State.driverCertPath = path;

                driverCert = new DeviceCertImpl(new FileDriverCertParser(path));

                return Error.SUCCESS;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return Error.GENERAL_FAILURE;
            }
        }

        internal bool ShallStampWithTabletPC()
        {
            return ShallStampWithTabletPC(productLicense);
        }

        /// <summary>
        /// A checksum failure yields an all-false result, which also counts as needing a stamp.
        /// </summary>
        private static bool ShallStampWithTabletPC(ProductLicenseCheckResult? productLicense) => productLicense == null ||
                                                                    productLicense.Value.IsDemo ||
                                                                    !productLicense.Value.IsValidTabletPC;

        internal bool ShallStampWithPad(ProductID productID)
        {
            return VendorProductIDs.MapPriraVoProductIDToDriverCertProductName.Find(productID).IsNone;
        }

        internal bool CheckDriverCert(ProductID productID)
        {
            var connectedDevName = VendorProductIDs.MapPriraVoProductIDToDriverCertProductName.Find(productID);

            if (IsProductCertWithSufficientPermissions(connectedDevName))
            {
                return true;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                var winDriverCertDialog = new WinDriverCertDialog();
                return winDriverCertDialog.Show() == Error.SUCCESS;
            }

            return false;
        }
    }
}
