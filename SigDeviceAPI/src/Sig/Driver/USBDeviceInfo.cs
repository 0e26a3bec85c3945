/*
 * Describes one pad found through the HID or TCP wrapper. FromHandle reads its vendor, product,
 * serial number, names and endpoint count once, and the rest of the class derives display text,
 * feature checks and component indices from those values. Firmware version, the component table
 * and the sign pad mode table are fetched lazily on first use and cached in fields. A lookup that
 * comes back None or null is repeated on the next call. Equality and hashing go through
 * Description, not the handle.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using LanguageExt;

using Sig.CustomExtensions;
using Sig.DeviceAPI;
using Sig.DeviceCom;
using Sig.Driver.Pad;

using NLog;

namespace Sig.Driver
{
	class USBDeviceInfo : IEquatable<USBDeviceInfo>
	{
		const string PadStringPrefix = "PriraVoPad_";
		uint numberOfEndPoints = 1;
		List<TComponentType> componentTypeTable = null;
		List<PadMode> signPadModeTable = null;
		/// <summary>
		/// None until GetPadVersion first reads it through FirmwareVersion.Read; a None result is
		/// not cached, so it is read again next time.
		/// </summary>
		Option<TPadResponseVersionNumber> padVersion = Option<TPadResponseVersionNumber>.None;
		static readonly Logger logger = LogManager.GetCurrentClassLogger();


		Option<TPadResponseVersionNumber> GetPadVersion()
		{
			if (this.padVersion.IsNone)
			{
				this.padVersion = FirmwareVersion.Read();
			}

			return this.padVersion;
		}


		internal uint DeviceHandle
		{
			get;
			private set;
		}


		internal VendorID VendorID
		{
			get;
			private set;
		}


		internal int ProductID
		{
			get;
			private set;
		}


		internal int Generation
		{
			get
			{
				// The product ID's upper bits; for example 0x0301 shifted right by 8 gives 3.
				return this.ProductID>>8;
			}
		}


		internal uint EndPointMask
		{
			get
			{
				// A bit array of numberOfEndPoints set bits, converted by ToNumeral; with the
				// default of 1 endpoint it holds one set bit.
				var numbers = new System.Collections.BitArray((int) this.numberOfEndPoints, true);
				var mask = numbers.ToNumeral();

				return (uint) mask;
			}
		}


		internal string VendorName
		{
			get;
			private set;
		}


		internal Option<string> NiceVendorName
		{
			get
			{
				var options = VendorProductIDs.MapVendorIDToVendorName();
				var maybeName = options.Find(this.VendorID);

				return maybeName;
			}
		}


		internal string ProductName
		{
			get;
			private set;
		}


		internal Option<string> NiceProductName
		{
			get
			{
				var options = VendorProductIDs.MapProductIDToProductName();
				// Two-step lookup: vendor first, then the product within that vendor's table. The
				// result is None if either is missing.
				var maybeName = options.Find(this.VendorID).Bind(map => map.Find((ProductID) this.ProductID));

				return maybeName;
			}
		}


		internal string maybeSerialNumber
		{
			get;
			private set;
		}


		internal string SerialNumber
		{
			get
			{
				// A null serial from the wrapper shows as Unknown, which also feeds Description
				// and so equality.
				return this.maybeSerialNumber??"Unknown";
			}
		}


		static USBDeviceInfo TryFromHandle(uint deviceHandle, CommunicationType communicationType)
		{
			const uint Failure = 0xffffffff;
			uint vendorID = 0;
			int? productID = null;
			string serialNumber = null;
			string vendorName = null;
			string productName = null;
			var endPointCount = (uint) 0;

			// Each transport has its own wrapper. CYTRIX and any other type leave productID null,
			// so the device is rejected below.
			if (CommunicationType.USB==communicationType)
			{
				vendorID = HidSharpWrapper.GetVendorID(deviceHandle);
				productID = HidSharpWrapper.GetProductID(deviceHandle);
				serialNumber = HidSharpWrapper.GetSerialNumber(deviceHandle);
				vendorName = HidSharpWrapper.GetVendorName(deviceHandle);
				productName = HidSharpWrapper.GetProductName(deviceHandle);
				endPointCount = HidSharpWrapper.GetEndPointCount(deviceHandle);
			}
			else
			if (CommunicationType.TCPIP==communicationType)
			{
				vendorID = TCPWrapper.GetVendorID(deviceHandle);
				productID = (int) TCPWrapper.GetProductID(deviceHandle);
				serialNumber = TCPWrapper.GetSerialNumber(deviceHandle);
				vendorName = TCPWrapper.GetVendorName(deviceHandle, 50);
				productName = TCPWrapper.GetProductName(deviceHandle, 50);
				endPointCount = TCPWrapper.GetEndPointCount(deviceHandle);
			}
			else
			if (CommunicationType.CYTRIX==communicationType)
			{
				vendorID = 0x0000;
				productID = null;
				serialNumber = null;
				vendorName = null;
				productName = null;
				endPointCount = 0;
			}

			// A missing product ID or the value -1 (0xffffffff read as int) marks a failed query,
			// and no instance is built.
			if (productID.HasValue && (unchecked((int) Failure)!=productID))
			{
				var deviceInfo = new USBDeviceInfo
				{
					DeviceHandle = deviceHandle,
					VendorID = (VendorID) (int) vendorID,
					ProductID = productID.Value,
					maybeSerialNumber = serialNumber,
					VendorName = vendorName,
					ProductName = productName,
					numberOfEndPoints = endPointCount
				};

				return deviceInfo;
			}
			else
			{
				logger.Error("Querying this device failed.");
				return null;
			}
		}


		internal static USBDeviceInfo FromHandle(uint deviceHandle, CommunicationType communicationType = CommunicationType.USB)
		{
			try
			{
				// Any exception while querying is logged as a warning and turned into null, so
				// Finder just skips the device.
				return TryFromHandle(deviceHandle, communicationType);
			}
			catch (Exception ex)
			{
				logger.Warn(ex);

				return null;
			}
		}


		Option<int> GetMajorVersion()
		{
			var maybeFirmwareVersion = GetPadVersion();
			var maybeMajorVersion = maybeFirmwareVersion.Map(x => (int) x.Major);

			return maybeMajorVersion;
		}


		internal bool IsSSPMessageSupported
		{
			get
			{
				var maybeMajorVersion = GetMajorVersion();
				// No firmware version counts as unsupported. SSP needs major version 6 or above,
				// so major 5 supports TRAM addressing but not SSP.
				var isSSPSupported = maybeMajorVersion.Match
				(
					major => 6<=major,
					() => false
				);

				return isSSPSupported;
			}
		}


		internal bool IsTRAMAddressingSupported
		{
			get
			{
				var maybeMajorVersion = GetMajorVersion();
				var isSSPSupported = maybeMajorVersion.Match
				(
					major => 5<=major,
					() => false
				);

				return isSSPSupported;
			}
		}


		internal bool CannotEncrypt()
		{
			return ! CanEncrypt();
		}


		bool CanEncrypt()
		{
			// PriraVoAsWell is not listed here, so pads with that vendor ID count as unable to
			// encrypt.
			return (VendorID.PriraVo==this.VendorID || VendorID.PriraVoInternational==this.VendorID);
		}


		internal string Description
		{
			get
			{
				const string descriptionDelimeter = " - ";
				// Gives text like "PriraVo GmbH - Standard Pad - SN: Unknown"; a missing vendor or
				// product name is replaced by FailureCode.String.
				var description = $@"{this.NiceVendorName.Match(x => x, FailureCode.String)}{descriptionDelimeter}{this.NiceProductName.Match(x => x, FailureCode.String)} - SN: {this.SerialNumber}";

				return description;
			}
		}


		public override string ToString()
		{
			return this.Description;
		}


		public override int GetHashCode()
		{
			// Hashing the description means two infos with the same names and serial number hash
			// alike, whatever their handles.
			return this.ToString().GetHashCode();
		}


		public bool Equals(USBDeviceInfo other)
		{
			if (other==null)
			{
				return false;
			}

			// Equal hash codes count as equal; the handle, endpoint count and cached tables are
			// not compared.
			var result = 0==(this.GetHashCode()-other.GetHashCode());

			return result;
		}


		void QueryComponentTableIfNull()
		{
			if (null==this.componentTypeTable)
			{
				// If the query returns null the field stays null, so the next call queries again.
				this.componentTypeTable = TWelrarenComSSPCommander.GetComponentIndex(this.DeviceHandle);
			}
		}


		internal int? GetComponentIndex(TComponentType componentType)
		{
			QueryComponentTableIfNull();
			if (null==this.componentTypeTable)
			{
				logger.Error("Component type table is missing.");

				return null;
			}

			if (this.componentTypeTable.Contains(componentType))
			{
				// The index is the position of the first matching entry in the table the pad
				// reported.
				var index = this.componentTypeTable.IndexOf(componentType);

				return index;
			}
			                      
			logger.Error("This component does not exist: {componentType}", componentType);
			logger.Error("There are these: {these}", string.Join(", ", this.componentTypeTable));

			return null;
		}


		void QuerySignPadModeIndexIfNull()
		{
			if (null==this.signPadModeTable)
			{
				// The sign pad mode table is enumerated for the sign pad component, passed by its
				// component index. With no such component the table stays null.
				var signPadIndex = GetComponentIndex(TComponentType.CT_SIGNPAD);
				if (signPadIndex.HasValue)
				{
					var signPadMode = (uint) signPadIndex;
					this.signPadModeTable = TWelrarenComSSPCommander.EnumerateSignPadModes(DeviceHandle, signPadMode);
				}
			}
		}


		internal int? GetSignPadModeIndex(PadMode modeType)
		{
			QuerySignPadModeIndexIfNull();
			if (null==this.signPadModeTable)
			{
				logger.Error("sign pad mode table is missing.");

				return null;
			}

			if (this.signPadModeTable.Contains(modeType))
			{
				var index = this.signPadModeTable.IndexOf(modeType);

				return index;
			}
			                      
			logger.Error("This mode does not exist: {mode}.", modeType);
			logger.Error("There are these: {these}", string.Join(", ", this.signPadModeTable));

			return null;
		}


		internal bool IsPriraVoGrayScreenPad
		{
			get
			{
				// Classification uses only the product ID, not the vendor ID.
				return VendorProductIDs.IsPriraVoGrayScreenPad(this.ProductID);
			}
		}


		internal bool IsPriraVoColorScreenPad
		{
			get
			{
				return VendorProductIDs.IsPriraVoColorScreenPad(this.ProductID);
			}
		}
	}
}
