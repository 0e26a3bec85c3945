namespace Sig.DeviceCom;

/// <summary>
/// Button definition for signature confirmation dialog (verification of signature)
/// </summary>
internal enum SignatureConfirmButton
{
    /// <summary>
    /// Zero is no valid button code, so an uninitialised value reads as unknown.
    /// </summary>
    UNKNOWN = 0x00,

    /// <summary>
    /// Positive feedback the signature. I.e. OK' action.
    /// </summary>
    Ok = 0x01,

    /// <summary>
    /// Try again if signature failed.  I.e. Repeat' action. When triggered this action also removes previously captured
    /// signature from the pad.
    /// </summary>
    Repeat = 0x02,

    /// <summary>
    /// Negative feedback the signature. I.e. Cancel' action.
    /// </summary>
    Cancel = 0x03
}
