/*
 * Extension methods that let callers treat any Device alike by dispatching on its concrete type.
 * LocalPad calls go through the static HidSharpWrapper, RemotePad calls go through the pad's own
 * tWrapper, and Pad-wide queries delegate to Pad; other device types fall back to None, false or
 * unit. Model checks, friendly names and the AES key lookup are all built on the VendorId,
 * ProductId and SerialNumber options. GetLock and Lock supply a lock object per device so that
 * callers can serialize work on the same pad.
 */
using System.Linq;
using Sig.DeviceAPI.Internal;
using System.Collections.Concurrent;
using LanguageExt;
using static LanguageExt.Prelude;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using static System.Drawing.Color;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using IniParser;
using IniParser.Parser;
using static Sig.DeviceCom.DeviceEx;

namespace Sig.DeviceCom
{
/// <summary>
/// Only support Device methods - i.e., stuff that should be general to all pads.
/// </summary>
internal static partial class DeviceEx
{
    /// <summary>
    /// Takes its lock from the same DeviceLock&lt;string&gt; source that GetLock uses, so a caller
    /// that passes a key of the same form as GetLock's gets that device's lock.
    /// </summary>
    internal static object LockOf(string x)
    {
        return DeviceLock<string>.GetLock(x);
    }

    /// <summary>
    /// The remote path passes 0u as an extra argument to the wrapper, while the local path takes
    /// only the pad.
    /// </summary>
    internal static Option<byte[]> GetFeature(this Device device)
    {
        return device switch
        {
            LocalPad p => HidSharpWrapper.GetFeature(p),
            RemotePad p => p.tWrapper.GetFeature(p, 0u),
            _ => None
        };
    }

    internal static bool SetFeature(this Device device, byte[] message)
    {
        return device switch
        {
            LocalPad p => HidSharpWrapper.SetFeature(p, message),
            RemotePad p => p.tWrapper.SetFeature(p, message),
            _ => false
        };
    }

    internal static bool WriteFileBuffer(this Device device, byte[] buffer)
    {
        return device switch
        {
            LocalPad p => HidSharpWrapper.WriteFileBuffer(p, buffer),
            RemotePad p => p.tWrapper.WriteFileBuffer(p, buffer),
            _ => false
        };
    }

    /// <summary>
    /// Only Pad subclasses carry identifiers, so any other Device yields None here and in ProductId
    /// and SerialNumber below.
    /// </summary>
    internal static Option<int> VendorId(this Device device)
    {
        return device is Pad pad
            ? pad.VendorId()
            : None;
    }

    internal static Option<int> ProductId(this Device device)
    {
        return device is Pad pad
            ? pad.ProductId()
            : None;
    }

    internal static Option<string> SerialNumber(this Device device)
    {
        return device is Pad pad
            ? pad.SerialNumber()
            : None;
    }

    /// <summary>
    /// Pads are named by serial number, and every TabletDevice shares the fixed name "Mouse".
    /// </summary>
    internal static Option<string> GetNameForSoftSignCert(this Device device)
    {
        return device switch
        {
            Pad p => p.SerialNumber(),
            TabletDevice _ => "Mouse",
            _ => None
        };
    }

    internal static Option<TPadResponseVersionNumber> FirmwareVersion(this Device device)
    {
        return device is Pad pad
            ? pad.FirmwareVersion()
            : None;
    }

    /// <summary>
    /// Local pads are keyed by product id and serial, not vendor, so two local pads with equal
    /// product and serial share a lock. Remote pads are keyed by handle, and every other device
    /// shares one common lock.
    /// </summary>
    internal static object GetLock(this Device device)
    {
        switch (device)
        {
            case LocalPad ld:
                return DeviceLock<string>.GetLock($"{ld.__ProductId}_{ld.__SerialNumber}");
            case RemotePad rd:
                return DeviceLock<string>.GetLock($"Remote_{rd.handle}");
            default:
                return DeviceLock<string>.GetLock("");
        }
    }

    internal static bool IsNaturaSignPadV1(this Device device)
    {
        bool CheckVendor(int vendorId) => vendorId == 5776;
        bool CheckProductId(int productId) => productId == 8192;
        // Both the vendor id (5776) and the product id (8192) must match, and a missing id counts
        // as no match.
        return VendorId(device).Map(CheckVendor).IfNone(false) && ProductId(device).Map(CheckProductId).IfNone(false);
    }

    internal static bool IsDuraSignMobile(this Device device)
    {
        bool CheckVendor(int vendorId) => vendorId switch
        {
            (int)Sig.DeviceAPI.Internal.VendorId.PriraVo => true,
            (int)Sig.DeviceAPI.Internal.VendorId.PriraVoInternational => true,
            _ => false
        };

        bool CheckProductId(int productId) => productId switch
        {
            (int)Sig.DeviceAPI.Internal.ProductId.duraSign_Mobile => true,
            (int)Sig.DeviceAPI.Internal.ProductId.duraSign_Mobile_Biometric => true,
            _ => false
        };

        return VendorId(device).Map(CheckVendor).IfNone(false) && ProductId(device).Map(CheckProductId).IfNone(false);
    }

    /// <summary>
    /// Only a NaturaSign V1 pad gets a key. An ini file beside the executing assembly takes
    /// precedence over the embedded resource. The serial number is looked up in the "Keys" section;
    /// '#' starts a comment, and for a repeated key the later value wins. A missing key gives null,
    /// and so does any exception while reading, parsing or looking up.
    /// </summary>
    internal static string? GetNaturaSignPadV1AesKey(this Device device)
    {
        if (!device.IsNaturaSignPadV1()) return null;

        try
        {
            var defaultKeyIni = new MemoryStream(Sig.DeviceAPI.Internal.Properties.Resources.hidkeysDotNet);
            var customKeyIniPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!,
                "hidkeysDotNet.ini");
            var textReader = File.Exists(customKeyIniPath)
                ? new StreamReader(customKeyIniPath)
                : new StreamReader(defaultKeyIni);
            var data = new IniDataParser
            {
                Configuration =
                {
                    CommentString = "#", AllowDuplicateKeys = true, OverrideDuplicateKeys = true,
                }
            }.Parse(textReader.ReadToEnd());

            var sectionWanted = data.Sections.GetSectionData("Keys");
            var idx = SerialNumber(device).FirstOrDefault();
            var property = sectionWanted.Keys.GetKeyData(idx);
            return property?.Value;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// This is true only when a vendor id is known and it is neither PriraVo vendor. A device with
    /// no vendor id gives false.
    /// </summary>
    internal static bool CannotEncrypt(this Device device)
    {
        bool CannotEncrypt(int vendorId) => !CanEncrypt(vendorId);

        bool CanEncrypt(int vendorId) => vendorId switch
        {
            (int)Sig.DeviceAPI.Internal.VendorId.PriraVo => true,
            (int)Sig.DeviceAPI.Internal.VendorId.PriraVoInternational => true,
            _ => false
        };

        return VendorId(device).Map(CannotEncrypt).IfNone(false);
    }

    internal static Option<string> NiceVendorName(this Device device)
    {
        var vendorExtract = VendorId(device);
        // The raw int is cast to the VendorId enum before the lookup, so a vendor id absent from
        // the map gives None.
        return vendorExtract
            .Map(v => (Sig.DeviceAPI.Internal.VendorId)v)
            .Bind(VendorProductIDs.MapVendorIDToVendorName().Find);
    }

    internal static Option<string> NiceProductName(this Device device)
    {
        var vendorExtract = VendorId(device);
        // Product names are keyed first by vendor, then by product. Both ids must be present, and
        // both lookups must succeed, or the result is None.
        var nameAndId = vendorExtract.SelectMany(_ => ProductId(device), (vendorId, productId) => (vendorId, productId));
        return nameAndId.SelectMany
        (
            a => VendorProductIDs.MapProductIDToProductName().Find((Sig.DeviceAPI.Internal.VendorId)a.vendorId)
                .Bind(map => map.Find((Sig.DeviceAPI.Internal.ProductId)a.productId)),
            (_, result) => result
        );
    }

    /// <summary>
    /// Tablets use their own name. For other devices, missing parts are dropped: vendor "V",
    /// product "P" and serial "42" give "V - P - SN: 42", and with no vendor name this becomes "P -
    /// SN: 42".
    /// </summary>
    internal static Option<string> Description(this Device device)
    {
        return device switch
        {
            TabletDevice td => Optional(td.name),
            _ =>
            NiceVendorName(device).Map(x => x + " - ").IfNone("") +
            NiceProductName(device).Map(x => x + " - ").IfNone("") +
            SerialNumber(device).Map(x => $"SN: {x}").IfNone("")
        };
    }

    /// <summary>
    /// Only the product id is checked, not the vendor.
    /// </summary>
    internal static bool IsColorPad(this Device device)
    {
        return ProductId(device).Map(VendorProductIDs.IsPriraVoColorScreenPad).IfNone(false);
    }

    internal static bool IsGrayPad(this Device device)
    {
        return ProductId(device).Map(VendorProductIDs.IsPriraVoGrayScreenPad).IfNone(false);
    }

    /// <summary>
    /// A missing component gives None, because ToUInt rejects negative values.
    /// </summary>
    internal static Option<uint> ComponentIndex(this Device device, TComponentType c)
    {
        // For components [X, CT_SIGNPAD] and c = CT_SIGNPAD, IndexOf gives 1, so the result is
        // Some(1u).
        return ComponentIndex(device).ToArr().IndexOf(c).ToUInt();
    }

    internal static Seq<TComponentType> ComponentIndex(Device device)
    {
        return device is Pad pad
            ? pad.ComponentIndex()
            : Seq<TComponentType>();
    }

    static Seq<PadMode> SignPadModes(Device device)
    {
        return device is Pad pad
            ? pad.SignPadModes()
            : Seq<PadMode>();
    }

    /// <summary>
    /// This is the position of the mode in the pad's mode list. A non-pad, or a mode not in the
    /// list, gives None.
    /// </summary>
    internal static Option<uint> SignPadModeIndex(this Device device, PadMode mode)
    {
        return SignPadModes(device).ToArr().IndexOf(mode).ToUInt();
    }

    internal static Option<byte[]> GetNotaryPublicKey(this Device device, byte cryptoId)
    {
        return device is Pad pad
            ? pad.NotaryPublicKey(cryptoId)
            : None;
    }

    /// <summary>
    /// Negatives, including -1 from a failed IndexOf, map to None.
    /// </summary>
    internal static Option<uint> ToUInt(this int x) => 0 <= x ? Some<uint>((uint)x) : None;

    /// <summary>
    /// The generation is the product id's high byte, so product id 0x0A05 gives 0x0A, which is 10.
    /// </summary>
    internal static Option<int> Generation(this Device device)
    {
        return ProductId(device).Map(x => x >> 8);
    }

    /// <summary>
    /// The lock is held for the whole of func and is released even if func throws. Devices that map
    /// to the same lock key run such calls one at a time.
    /// </summary>
    internal static R Lock<R>(this Device device, Func<R> func)
    {
        lock (device.GetLock())
        {
            return func();
        }
    }

    /// <summary>
    /// Local pads register through HidSharpWrapper and remote pads through their wrapper's
    /// device-removed hook. Other devices register nothing.
    /// </summary>
    internal static Unit SetDisconnect(this Device device, Action callback)
    {
        return device switch
        {
            LocalPad p => HidSharpWrapper.SetDisconnect(p, callback),
            RemotePad p => p.tWrapper.SetOnDeviceRemoved(p, callback),
            _ => unit
        };
    }

    internal static Unit ResetDisconnect(this Device device)
    {
        // Only local pads have a callback to reset here; remote pads and other devices return unit
        // unchanged.
        return device is LocalPad pad ? HidSharpWrapper.ResetDisconnect(pad) : unit;
    }

    internal static Option<bool> IsSspMessagingSupported(this Device device)
    {
        // Non-pads report false wrapped in an Option rather than None.
        return device is Pad pad
            ? SspSupport.IsSspMessagingSupported(pad)
            : false;
    }

    internal static Option<IDisposable> OpenStreamToDispose(this Device device)
    {
        // Only local pads open a stream; the caller owns the returned IDisposable and must dispose
        // it.
        return device is LocalPad pad ? HidSharpWrapper.OpenStreamToDispose(pad) : None;
    }

    internal static bool SoftReset(this Device device, uint strategy)
    {
        // Without an SSPCommander component no reset is sent and the
        // result is false.
        bool go(Pad p, uint d)
        {
            //get the index of the commander in the component list
            return p
                .ComponentIndex(TComponentType.CT_SIGNPAD)
                .Map(c => TWelrarenComSSPCommander.SoftReset(p, c, d))
                .IfNone(false);
        }

        // The component index passed to TWelrarenComSSPCommander.SoftReset is the position of
        // CT_SIGNPAD in the pad's component list, and a non-pad gives false.
        return device is Pad pad ? go(pad, strategy) : false;
    }
}
}
