/*
 * Base class for signature pads that fetches device properties on demand and caches them in
 * fields. Each public accessor goes through a Get overload: an Option field is filled on the first
 * Some, and a Seq field on the first non-empty result. Until then, every call queries the device
 * again. Firmware, component list, sign pad modes, crypto ID info and notary keys come from
 * command helpers that receive this pad. Vendor, product and serial number come from virtual
 * getters that subclasses can override.
 */
using LanguageExt;
using Sig.DeviceAPI.Internal.Pad;
using Sig.DeviceCom;
using System;

using static LanguageExt.Prelude;

namespace Sig.DeviceCom
{
	/// <summary>
	/// <para>Signature Device ID (VendorId, ProductId, SerialNo)</para>
	/// </summary>
	internal abstract class Pad : Device
	{
		internal TCPWrapper       tWrapper;

		Option<int>               vendorId;
		Option<int>               productId;
		Option<string>            serialNumber;
		Option<TPadResponseVersionNumber>  firmwareVersion;
		Seq<TComponentType>       componentIndex;
		Seq<PadMode>              signPadModeIndex;
		Option<byte[]>            cryptoIdInfos;
		Map<byte, byte[]>         notaryPublicKey;


		/// <summary>
		/// By default these return the cached field itself, so they yield None unless a subclass
		/// overrides them or the field was already set.
		/// </summary>
		private protected virtual Option<int>                          GetProductId()  => productId;
		private protected virtual Option<int>                          GetVendorId()  => vendorId;
		private protected virtual Option<string>                       GetSerialNumber() => serialNumber;
		Option<TPadResponseVersionNumber>                        GetFirmwareVersion() => Sig.DeviceAPI.Internal.Pad.FirmwareVersion.GetFirmwareVersion(this);
		Seq<TComponentType>                                      GetComponentIndex() => TWelrarenComSSPCommander.GetComponentIndex(this);
		/// <summary>
		/// Enumerates modes only for the sign pad component's index, if there is one. With no sign
		/// pad the result is empty, so it is asked for again on the next call.
		/// </summary>
		Seq<PadMode>                                             GetSignPadModes() => ComponentIndex(TComponentType.CT_SIGNPAD)
		                                                                          .Map(c => TWelrarenComSSPCommander.EnumerateSignPadModes(this, c))
		                                                                          .ToSeq()
		                                                                          .Flatten();
		Option<byte[]>                                           GetCryptoIdInfos() => PadCryptoId.GetCryptoIdInfosNow(this);
		Option<byte[]>                                           GetNotaryPublicKey(byte cryptoId) => PadNotaryKey.GetNotaryPublicKey(this, cryptoId);

		internal          Option<int>                                   ProductId()         => Get(ref productId, GetProductId);
		internal          Option<int>                                   VendorId()          => Get(ref vendorId, GetVendorId);
		internal          Option<string>                                SerialNumber()      => Get(ref serialNumber, GetSerialNumber);
		internal          Option<TPadResponseVersionNumber>                        FirmwareVersion()   => Get(ref firmwareVersion, GetFirmwareVersion);
		internal          Seq<TComponentType>                                      ComponentIndex()    => Get(ref componentIndex, GetComponentIndex);
		/// <summary>
		/// Gives the position of c in the component list; for example, [X, CT_SIGNPAD] gives 1 for
		/// CT_SIGNPAD. IndexOf yields -1 when c is absent, and ToUInt turns the position into the
		/// Option.
		/// </summary>
		internal          Option<uint>                                             ComponentIndex(TComponentType c) => ComponentIndex().ToArr().IndexOf(c).ToUInt();
		internal          Seq<PadMode>                                             SignPadModes()      => Get(ref signPadModeIndex, GetSignPadModes);
		internal          Option<byte[]>                                           CryptoIdInfos()     => Get(ref cryptoIdInfos, GetCryptoIdInfos);

		/// <summary>
		/// Caches keys per crypto ID in an immutable Map, so the updated map must be assigned back
		/// to the field.
		/// </summary>
		internal Option<byte[]> NotaryPublicKey(byte cryptoId)
		{
			var (map, key) = notaryPublicKey.FindOrMaybeAdd(cryptoId, () => GetNotaryPublicKey(cryptoId));
			notaryPublicKey = map;
			return key;
		}

		/// <summary>
		/// BiBind keeps an existing Some and calls get only while the field is None; a None result
		/// is stored and retried on the next call.
		/// </summary>
		internal Option<T> Get<T>(ref Option<T> x, Func<Option<T>> get)
		{
			x = x.BiBind(Some, get);
			return x;
		}
		
		/// <summary>
		/// An empty sequence is treated as not yet fetched, so a device that truly returns nothing
		/// is queried on every call.
		/// </summary>
		internal Seq<T> Get<T>(ref Seq<T> x, Func<Seq<T>> get)
		{
			x = x.IsEmpty ? get() : x;
			return x;
		}
	}
}
