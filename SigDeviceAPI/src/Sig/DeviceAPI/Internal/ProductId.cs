/*
 * Numeric product ids found in device product strings, stored as int. The hex values are not
 * sequential and are not the FilterDeviceKind numbers.
 */
namespace Sig.DeviceAPI.Internal {
    /// <summary>
    /// This is the product id in the product string of the devices.
    /// </summary>
    internal enum ProductId : int {
        naturaSign_Standard_1 = 0x2000,
        naturaSign_Standard_2 = 0x2001,
        naturaSign_Colour_OldNotSold = 0x2002,
        /// <summary>
        /// naturaSign_Colour and quateza_significant_color_pad_6 both equal 0x0601, so a parsed
        /// 0x0601 matches both names, and Enum.ToString or a switch can show only one of them.
        /// </summary>
        naturaSign_Colour = 0x0601,
        naturaSign_Biometric_5_6 = 0x06E1,
        naturaSign_Mobile = 0x0701,
        naturaSign_Biometric_4_5 = 0x07E1,
        naturaSign_Comfort = 0x0801,
        naturaSign_Flawless = 0x0881,
        naturaSign_Classic = 0x0901,
        naturaSign_Biometric_4_0 = 0x09E1,
        duraSign_Universal = 0x0C01,
        duraSign_Brilliance = 0x0CE1,
        duraSign_Biometric_5_0 = 0x0CF1,
        duraSign_10_0 = 0x0D01,
        duraSign_Biometric_10_0 = 0x0DF1,
        duraSign_Mobile = 0x0F01,
        duraSign_Mobile_Biometric = 0x0FE1,
        quateza_significant_color_pad_6 = 0x0601,
    }
}
