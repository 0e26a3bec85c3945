/*
 * Reads a device's identity, firmware version and display geometry once, when Of is called. Each
 * value is stored as an Option, so the public properties report absent data as 0, 0.0 or null
 * instead of failing. Display and touch sizes come from a DevHardware entry looked up by product
 * id, so they are all zero when no product id could be read. Free RAM works differently: Of stores
 * a closure, so each FreeRAMSize read queries the device again.
 */
using LanguageExt;
using Sig.DeviceAPI.Internal;

namespace Sig.DeviceAPI;

public class Hardware : IHardware
{
    private readonly Option<int> vendorId;
    private readonly Option<int> productId;
    private readonly Option<string> serialNumber;
    private readonly Option<string> vendorName;
    private readonly Option<string> productName;
    private readonly Option<Version> firmwareVersion;
    /// <summary>
    /// Per-product geometry that every display and touch property maps into.
    /// </summary>
    private readonly Option<DevHardware> hardwareMap;

    public int DisplayWidth
        => hardwareMap.Map(x => x.DispWidth).IfNone(0);

    public int DisplayHeight
        => hardwareMap.Map(x => x.DispHeight).IfNone(0);

    public double DisplayWidthInmm
        => hardwareMap.Map(x => x.DispWidthInmm).IfNone(0.0);

    public double DisplayHeightInmm
        => hardwareMap.Map(x => x.DispHeightInmm).IfNone(0.0);

    public int DisplayWidthSansButtonBar
        => hardwareMap.Map(x => x.DispWidthSansButtonBar).IfNone(0);

    public int DisplayHeightSansButtonBar
        => hardwareMap.Map(x => x.DispHeightSansButtonBar).IfNone(0);

    public int TouchWidth
        => hardwareMap.Map(x => x.TouchWidth).IfNone(0);

    public int TouchHeight
        => hardwareMap.Map(x => x.TouchHeight).IfNone(0);

    /// <summary>
    /// Run on each FreeRAMSize access, so the value reflects the device at read time rather than at
    /// construction. A Left result becomes 0.
    /// </summary>
    private readonly Func<Either<Error, int>> freeRamSize;
    public int FreeRAMSize =>
        freeRamSize().IfLeft(0);
    
    public int VendorId => vendorId.IfNone(0);
    public int ProductId => productId.IfNone(0);

    /// <summary>
    /// Unlike the numeric properties, these return null rather than a default value when the value
    /// was not read.
    /// </summary>
    public string SerialNumber => serialNumber.IfNoneUnsafe(() => null!);
    public string VendorName => vendorName.IfNoneUnsafe(() => null!);
    public string ProductName => productName.IfNoneUnsafe(() => null!);

    public Version FirmwareVersion =>
        firmwareVersion.MatchUnsafe(x => x, () => null!);
    
    private Hardware(Option<int> vendorId,
                     Option<int> productId,
                     Option<string> serialNumber,
                     Option<string> vendorName,
                     Option<string> productName,
                     Option<Version> firmwareVersion,
                     Option<DevHardware> hardwareMap,
                     Func<Either<Error, int>> freeRamSize)
    {
        this.vendorId = vendorId;
        this.productId = productId;
        this.serialNumber = serialNumber;
        this.vendorName = vendorName;
        this.productName = productName;
        this.firmwareVersion = firmwareVersion;
        this.hardwareMap = hardwareMap;
        this.freeRamSize = freeRamSize;
    }

    /// <summary>
    /// Only the free-RAM query is deferred; all other device reads happen here.
    /// </summary>
    internal static Hardware Of(Sig.DeviceCom.Device device)
    {
        var serialNumber = Sig.DeviceCom.DeviceEx.SerialNumber(device);
        var vendorId = Sig.DeviceCom.DeviceEx.VendorId(device);
        var productId = Sig.DeviceCom.DeviceEx.ProductId(device);
        var vendorName = Sig.DeviceCom.DeviceEx.NiceVendorName(device);
        var productName = Sig.DeviceCom.DeviceEx.NiceProductName(device);
        // Converts the device's four-part version into System.Version by casting each component to
        // int.
        var firmwareVersion = Sig.DeviceCom.DeviceEx.FirmwareVersion(device).Map(v => new Version((int)v.Major, (int)v.Minor, (int)v.Patch, (int)v.Revision));
        // Depends on the product id, so it is None whenever the product id is None.
        var hardwareMap = productId.Map(p => DevHardwareMap.Get((ProductId)p));
        // Not invoked here; the captured device lets GetFreeRam run on each FreeRAMSize read.
        Func<Either<Error, int>> freeRamSize = () => Internal.Pad.Memory.GetFreeRam(device);

        return new Hardware(vendorId, productId, serialNumber, vendorName, productName,
            firmwareVersion, hardwareMap, freeRamSize);
    }
}
