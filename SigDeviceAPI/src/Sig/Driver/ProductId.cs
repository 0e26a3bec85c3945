/*
 * Named hexadecimal identifiers for device vendors and products, each value fitting in 16 bits; a
 * cast from any integer succeeds even when no member matches.
 */
namespace Sig.Driver;

internal enum VendorID {
    StepOver                = 0x22C9,
    StepOverAsWell          = 0x1690,
    StepOverInternational   = 0x2689,
    Xyzmo                   = 0x268E,
    Topaz                   = 0x06A8
}

internal enum ProductID {
    naturaSign_Standard_1           = 0x2000,
    naturaSign_Standard_2           = 0x2001,
    naturaSign_Colour               = 0x0601,
    naturaSign_Biometric_5_6        = 0x06E1,
    naturaSign_Mobile               = 0x0701,
    naturaSign_Biometric_4_5        = 0x07E1,
    naturaSign_Comfort              = 0x0801,
    naturaSign_Flawless             = 0x0881,
    naturaSign_Classic              = 0x0901,
    naturaSign_Biometric_4_0        = 0x09E1,
    duraSign_Universal              = 0x0C01,
    duraSign_Brilliance             = 0x0CE1,
    duraSign_Biometric_5_0          = 0x0CF1,
    duraSign_10_0                   = 0x0D01,
    duraSign_Biometric_10_0         = 0x0DF1,
    /// <summary>
    /// Shares 0x0601 with naturaSign_Colour, so the two names compare equal and ToString on that
    /// value may return either.
    /// </summary>
    xyzmo_significant_color_pad_6   = 0x0601
}
