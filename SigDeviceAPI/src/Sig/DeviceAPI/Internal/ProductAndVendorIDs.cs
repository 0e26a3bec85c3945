namespace Sig.DeviceAPI.Internal;

/// <summary>
/// Product ID.
/// </summary>
internal enum ProductID
{
    /// <summary>
    /// Product ID of naturaSign pad - standard type.
    /// </summary>
    naturaSign_Standard_1 = 0x2000,

    /// <summary>
    /// Product ID of naturaSign pad - standard type.
    /// </summary>
    naturaSign_Standard_2 = 0x2001,

    /// <summary>
    /// Product ID of naturaSign pad - colour.
    /// </summary>
    naturaSign_Colour = 0x0601,

    /// <summary>
    /// Product ID Biometric Edition 5.6.
    /// </summary>
    naturaSign_Biometric_5_6 = 0x06E1,

    /// <summary>
    /// Product ID of naturaSign pad - Mobile.
    /// </summary>
    naturaSign_Mobile = 0x0701,

    /// <summary>
    /// Product ID Biometric Edition 4.5.
    /// </summary>
    naturaSign_Biometric_4_5 = 0x07E1,

    /// <summary>
    /// Product ID of naturaSign pad - Comfort.
    /// </summary>
    naturaSign_Comfort = 0x0801,

    /// <summary>
    /// Product ID of naturaSign pad - Flawless.
    /// </summary>
    naturaSign_Flawless = 0x0881,

    /// <summary>
    /// Product ID of naturaSign pad - Classic.
    /// </summary>
    naturaSign_Classic = 0x0901,

    /// <summary>
    /// Product ID Biometric Edition 4.0.
    /// </summary>
    naturaSign_Biometric_4_0 = 0x09E1,

    /// <summary>
    /// Universal Edition.
    /// </summary>
    duraSign_Universal = 0x0C01,

    /// <summary>
    /// Brilliance Edition.
    /// </summary>
    duraSign_Brilliance = 0x0CE1,

    /// <summary>
    /// Biometric Edition.
    /// </summary>
    duraSign_Biometric_5_0 = 0x0cf1,

    /// <summary>
    /// Duradisplay.
    /// </summary>
    duraSign_10_0 = 0x0d01,

    /// <summary>
    /// Duradisplay Biometric Edition.
    /// </summary>
    duraSign_Biometric_10_0 = 0x0df1,

    /// <summary>
    /// Product ID of xyzmo pad - Significant Color Pad 6.
    /// </summary>
    xyzmo_significant_color_pad_6 = 0x0601
}

/// <summary>
/// USB vendor identifiers of the supported pad ranges.
/// </summary>
internal enum VendorID
{
    /// <summary>
    /// StepOver Product Range
    /// </summary>
    PriraVo = 0x22c9,

    /// <summary>
    /// StepOver Product Range
    /// </summary>
    PriraVoOldUnEncryptedPad = 0x1690,

    /// <summary>
    /// StepOver International Product Range
    /// </summary>
    PriraVoInternational = 0x2689,

    /// <summary>
    /// xyzmo Product Range.
    /// </summary>
    Xyzmo = 0x268e,

    /// <summary>
    /// Topaz Product Range
    /// </summary>
    Topaz = 0x06A8
}
