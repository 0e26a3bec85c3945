/*
 * Enumerates connected signature pads for the active communication type, either local USB or
 * remote over TCP/IP or Citrix. It then narrows them to the vendor and product ids selected by a
 * device filter. Tablet digitizers are found separately.
 */
using System;
using System.Linq;
using LanguageExt;
using Sig.DeviceCom.ContinuousScroll;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal;

using DeviceCom;
using TabletPc;
using static VendorProductIDs;

internal class Finder
{
    /// <summary>
    /// Raised before each filtered search, before any device is enumerated.
    /// </summary>
    internal static event Action SearchStarted;

    /// <summary>
    /// Set by the filtered Find and used only by the remote lookup. The parameterless Find needs it
    /// assigned before it runs with a TCP/IP or Citrix communication type.
    /// </summary>
    internal TCPWrapper tcpWrapper;

    /// <summary>
    /// An empty id list means no filtering on that id. A non-empty list excludes devices whose id
    /// cannot be read. The result is lazy Seq filtering over the devices found at call time.
    /// </summary>
    internal Seq<Device> Find(FilterDeviceKind DeviceFilter, TCPWrapper tWrapper)
    {
        tcpWrapper = tWrapper;

        SearchStarted?.Invoke();
        var devices = Find();

        var vendorIds = GetVendorIds(DeviceFilter);
        var productIds = GetProductIds(DeviceFilter);
        return devices
            .Where(device =>
            {
                if (vendorIds.Any())
                {
                    var vendorId = device.VendorId().Map(x => (VendorId) x);
                    return vendorId.Map(v => vendorIds.Contains(v)).IfNone(false);
                }

                return true;
            })
            .Where(device =>
            {
                if (productIds.Any())
                {
                    var productId = device.ProductId();
                    return productId.Map(p => productIds.Contains(p)).IfNone(false);
                }

                return true;
            });
    }

    internal Seq<Device> Find()
    {
        // Citrix uses the same remote lookup as TCP/IP, and any other communication type finds no
        // devices.
        return HidCommander.communicationType switch
        {
            CommunicationType.USB => FindUsbDevices().Map(d => (Device) d),
            CommunicationType.TCPIP => FindRemoteUsbDevices().Map(d => (Device) d),
            CommunicationType.CITRIX => FindRemoteUsbDevices().Map(d => (Device) d),
            _ => new Seq<Device>()
        };
    }

    private Seq<RemotePad> FindRemoteUsbDevices()
    {
        return tcpWrapper.GetRemoteUsbDevices();
    }

    private static Seq<LocalPad> FindUsbDevices()
    {
        return HidSharpWrapper.FindUsbDevices();
    }

    internal static Seq<TabletDevice> FindTabletDevices()
    {
        // Flattens the result of TabletDevice.Of for each digitizer, keeping only the digitizers
        // for which it yields a device.
        return SignatureRectangleForm.GetDigitizers().ToSeq().Map(TabletDevice.Of).Bind(x => x.ToSeq());
    }
}
