using System;

namespace Sig.DeviceAPI
{
    public enum CopyBufOption
    {
        /// <summary>
        /// SwitchBuffer has the value 0, which the obsolete member below shares.
        /// </summary>
        SwitchBuffer = 0, /* 0 for backward compatibilty, but somewhat unclear */
        CopyCurrentToShadow = 1,
        CopyShadowToCurrent = 2,

        /* for backward compatibility - overlap enum values intentionally (see values of above enums and below enums, respectively */

        [Obsolete("Please use SwitchBuffer instead")]
        DoNotCopyCurrentToShadowBeforeSwitching = 0,
        /// <summary>
        /// Equal to CopyCurrentToShadow, so the two names cannot be told apart at run time.
        /// </summary>
        [Obsolete("Please use CopyCurrentToShadow instead")]
        CopyCurrentToShadowBeforeSwitching = 1,
    }
}
