/*
 * Describes one attached pad and queries it lazily. TryFromHandle reads vendor, product, serial,
 * names and endpoint count through the USB or TCP/IP wrappers, and builds an instance only when a
 * valid product ID came back. FromHandle wraps it so that any exception yields null. Firmware
 * version, component table and sign pad mode table are each fetched from the device on first use
 * and cached in the instance. Equality and hashing compare the display description, not the
 * handle.
 */
using System;
using System.Collections;
using System.Collections.Immutable;
using System.Linq;
using Sig.CustomExtensions;
using Sig.DeviceCom;
using LanguageExt;
using NLog;
using static LanguageExt.Prelude;
using static LanguageExt.Map;
using static Sig.DeviceCom.TWelrarenComSSPCommander;
using static Sig.DeviceCom.HidSharpWrapper;

namespace Sig.DeviceAPI.Internal
{
    internal class USBDeviceInfo : IEquatable<USBDeviceInfo>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private const string PadStringPrefix = "PriraVoPad_";
        private uint numberOfEndPoints = 1;

        /// <summary>
        /// Cached only once a read succeeds. While it stays None, each GetPadVersion call asks the
        /// device again.
        /// </summary>
        private Option<TPadResponseVersionNumber> padVersion;

        private Option<TPadResponseVersionNumber> GetPadVersion()
        {
            if (padVersion.IsNone)
                padVersion = Pad.FirmwareVersion.Read();

            return padVersion;
        }

        internal uint DeviceHandle { get; private set; }

        internal VendorID VendorID { get; private set; }

        internal int ProductID { get; private set; }

        /// <summary>
        /// The product ID shifted right by eight bits. For example, product ID 0x0512 gives
        /// generation 5.
        /// </summary>
        internal int Generation { get => this.ProductID >> 8; }

        /// <summary>
        /// Built from a BitArray holding numberOfEndPoints bits, all set, then converted by
        /// ToNumeral. With zero endpoints the array is empty.
        /// </summary>
        internal uint EndPointMask { get => (uint) new BitArray((int) this.numberOfEndPoints, true).ToNumeral(); }

        internal string VendorName { get; private set; }
        internal Option<string> NiceVendorName => VendorProductIDs.MapVendorIDToVendorName().Find(this.VendorID);

        internal string ProductName { get; private set; }

        /// <summary>
        /// Looks up the vendor's product map first, then the product ID within it. The result is
        /// None if either lookup fails.
        /// </summary>
        internal Option<string> NiceProductName =>
            VendorProductIDs.MapProductIDToProductName()
                .Find(this.VendorID)
                .Bind(map => map.Find((ProductID) this.ProductID));

        internal string? maybeSerialNumber { get; private set; }

        internal string SerialNumber => this.maybeSerialNumber ?? "Unknown";

        private const uint Failure = uint.MaxValue;

        private static USBDeviceInfo? TryFromHandle(uint deviceHandle,
            CommunicationType communicationType = CommunicationType.USB)
        {
            var vendorID = 0u;
            int? productID = null;
            string? serial = null;
            string? VendorName = null, ProductName = null;
            var numberOfEndPoints = 0u;

            if (communicationType == CommunicationType.USB)
            {
                vendorID = GetVendorID(deviceHandle);
                productID = (int?) HidSharpWrapper.GetProductID(deviceHandle, 0u);
                serial = GetSerialNumber(deviceHandle);
                VendorName = GetVendorName(deviceHandle);
                ProductName = GetProductName(deviceHandle, 0u);
                numberOfEndPoints = GetEndPointCount(deviceHandle);
            }
            else if (communicationType == CommunicationType.TCPIP)
            {
                vendorID = TCPWrapper.GetVendorID(deviceHandle);
                productID = (int?) TCPWrapper.GetProductID(deviceHandle);
                serial = TCPWrapper.GetSerialNumber(deviceHandle);
                VendorName = TCPWrapper.GetVendorName(deviceHandle, 50);
                ProductName = TCPWrapper.GetProductName(deviceHandle, 50);
                numberOfEndPoints = TCPWrapper.GetEndPointCount(deviceHandle);
            }
            else if (communicationType == CommunicationType.CYTRIX)
            {
                vendorID = 0;
                productID = null;
                serial = null;
                VendorName = null;
                ProductName = null;
                numberOfEndPoints = 0;
            }


            // A product ID whose bits equal the Failure constant, -1 as an int, is rejected just
            // like a missing one.
            if (productID.HasValue && Failure != (uint) (int) productID)
                return new USBDeviceInfo
                {
                    DeviceHandle = deviceHandle,
                    VendorID = (VendorID) (int) vendorID,
                    ProductID = productID.Value,
                    maybeSerialNumber = serial,
                    VendorName = VendorName,
                    ProductName = ProductName,
                    numberOfEndPoints = numberOfEndPoints
                };

            logger.Error("Querying this device failed.");
            return null;
        }

        internal static USBDeviceInfo? FromHandle(uint deviceHandle,
            CommunicationType communicationType = CommunicationType.USB)
        {
            try
            {
                return TryFromHandle(deviceHandle, communicationType);
            }
            catch (Exception e)
            {
                // Any exception during the queries is treated as an unreadable device. Only the
                // handle is logged, not the exception.
                logger.Warn(
                    $"Failed to get device informations for device handle {deviceHandle}. This could be an unsupported device.");
                return null;
            }
        }

        private Option<int> GetMajorVersion()
        {
            var maybeVersion = GetPadVersion();
            return maybeVersion.Map(x => (int) x.Major);
        }

        /// <summary>
        /// SSP messages need firmware major version 6 or higher, while TRAM addressing needs 5 or
        /// higher. For example, major 5 supports TRAM addressing but not SSP messages. Both are
        /// false when the version cannot be read.
        /// </summary>
        internal bool IsSSPMessageSupported
        {
            get
            {
                var major = GetMajorVersion();
                return major.Match(
                    v => 6 <= v,
                    () => false);
            }
        }

        internal bool IsTRAMAddressingSupported
        {
            get
            {
                var major = GetMajorVersion();
                return major.Match(
                    v => 5 <= v,
                    () => false);
            }
        }

        internal bool CannotEncrypt()
        {
            return !CanEncrypt();
        }

        /// <summary>
        /// Decided from the vendor ID alone: only the two vendor IDs compared here count as able to
        /// encrypt.
        /// </summary>
        private bool CanEncrypt()
        {
            return VendorID.PriraVo == this.VendorID || VendorID.PriraVoInternational == this.VendorID;
        }

        /// <summary>
        /// An unknown vendor falls back to FailureCode.String. An unknown product tries the raw
        /// ProductName first, then FailureCode.String.
        /// </summary>
        internal string Description => NiceVendorName.Match(x => x, FailureCode.String)
                                       + descriptionDelimeter
                                       + NiceProductName.Match(x => x, ProductName ?? FailureCode.String)
                                       + " - SN: " + SerialNumber;

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// Hash and equality both come from Description, so two instances with the same vendor,
        /// product and serial are equal even with different device handles.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public bool Equals(USBDeviceInfo other)
        {
            if (other == null) return false;

            return GetHashCode() == other.GetHashCode();
        }

        private Seq<TComponentType> componentTypeTable = Seq<TComponentType>.Empty;
        private const string descriptionDelimeter = " - ";
        private ImmutableList<PadMode> signPadModeTable = ImmutableList<PadMode>.Empty;

        /// <summary>
        /// An empty result is not cached, so each later call queries the device again until it
        /// returns components.
        /// </summary>
        private void QueryComponentTableIfEmpty()
        {
            if (componentTypeTable.IsEmpty)
                componentTypeTable = TWelrarenComSSPCommander.GetComponentIndex(DeviceHandle);
        }

        internal int? GetComponentIndex(TComponentType componentType)
        {
            QueryComponentTableIfEmpty();

            if (componentTypeTable.IsEmpty)
            {
                logger.Error("Component type table is missing.");
                return null;
            }

            // The index is the position of the first matching entry in the table the device
            // reported.
            if (componentTypeTable.Contains(componentType))
                return componentTypeTable.ToImmutableList().IndexOf(componentType);

            logger.Error("This component does not exist: {componentType}", componentType);
            logger.Error("There are these: {these}", string.Join(", ", componentTypeTable));
            return null;
        }

        /// <summary>
        /// The mode table is fetched only when the sign pad component exists. Its index in the
        /// component table is passed to EnumerateSignPadModes.
        /// </summary>
        private void QuerySignPadModeIndexIfEmpty()
        {
            if (signPadModeTable.IsEmpty)
            {
                var maybeIndex = GetComponentIndex(TComponentType.CT_SIGNPAD);
                if (maybeIndex != null)
                    signPadModeTable =
                        EnumerateSignPadModes(DeviceHandle, (uint) maybeIndex);
            }
        }

        internal int? GetSignPadModeIndex(PadMode modeType)
        {
            QuerySignPadModeIndexIfEmpty();

            if (signPadModeTable == null)
            {
                logger.Error("sign pad mode table is missing.");
                return null;
            }

            // If the mode table stayed empty, this lookup fails and the mode is reported as not
            // existing.
            if (signPadModeTable.Contains(modeType))
                return signPadModeTable.IndexOf(modeType);

            logger.Error("This mode does not exist: {mode}.", modeType);
            logger.Error("There are these: {these}", string.Join(", ", signPadModeTable));
            return null;
        }

        internal bool IsPriraVoGrayScreenPad => VendorProductIDs.IsPriraVoGrayScreenPad(this.ProductID);

        internal bool IsPriraVoColorScreenPad => VendorProductIDs.IsPriraVoColorScreenPad(this.ProductID);
    }
}
