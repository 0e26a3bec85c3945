/*
 * Scroll and centering choices for SetSignatureRectangle, each built by OR-ing the internal
 * SignRectOptionBits.
 */
using System;

namespace Sig.DeviceAPI
{
    public enum SignRectOption
    {
        /// <summary>
        /// Zero sets no bit, so it neither scrolls nor centres.
        /// </summary>
        SetBeginOfSigArea = 0,
        ScrollXY = (int)(SignRectOptionBits.scrollXEnable | SignRectOptionBits.scrollYEnable),           //0b0000_0011,
        /// <summary>
        /// Example: scrollXEnable 1 | centerYEnable 8 gives 9, matching the binary note.
        /// </summary>
        ScrollXCenterY = (int)(SignRectOptionBits.scrollXEnable | SignRectOptionBits.centerYEnable),     //0b0000_1001,
        ScrollYCenterX = (int)(SignRectOptionBits.scrollYEnable | SignRectOptionBits.centerXEnable),     //0b0000_0110,
        CenterXY = (int)(SignRectOptionBits.centerXEnable | SignRectOptionBits.centerYEnable),           //0b0000_1100,
    }

    /// <summary>
    /// Bit meanings are 1 scroll X, 2 scroll Y, 4 centre X and 8 centre Y; each public option
    /// combines exactly one X behaviour with one Y behaviour.
    /// </summary>
    [Flags]
    internal enum SignRectOptionBits
    {
        scrollXEnable = 1,
        scrollYEnable = 2,
        centerXEnable = 4,
        centerYEnable = 8
    }
}
