/*
 * Device family filter used by DeviceSearch and EnumerateDevices, whose default argument is
 * dkPriraVo. The values run in sequence from 0 to 25 and are not the hex product codes in
 * ProductId, so the two enums can't be cast into each other.
 */
namespace Sig.DeviceAPI
{
    public enum FilterDeviceKind
    {
        dkNoDevice = 0,
        dkPriraVo = 1,
        dkTabletPC = 2,
        dkTopaz = 3,
        dkNaturaSignV1 = 4,
        dkSmartPhone = 5,
        dkMSInkTable = 6,
        dkNaturaSignV3 = 7,
        dkNaturaSignColour = 8,
        dkNaturaSignColourM = 9,
        dkNaturaSignColourM2 = 10,
        dkNaturaSignMobile = 11,
        dkNaturaSignFlawless = 12,
        dkNaturaSignComfort = 13,
        dkNaturaSignClassic = 14,
        dkNaturaSignBiometric = 15,
        dkNaturaSignColorPad2 = 16,
        dkNaturaSignUniversal = 17,
        dkNaturaSignBrilliance = 18,
        dkDuraSignBiometric = 19,
        dkNaturaSignColourBiometric = 20,
        dkNaturaSignMobileBiometric = 21,
        dkDuraSignGen13Standard = 22,
        dkDuraSignGen13Biometric = 23,
        dkDuraSignGen15Standard = 24,
        dkDuraSignGen15Biometric = 25
    }
}
