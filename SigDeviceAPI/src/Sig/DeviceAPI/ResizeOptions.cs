/*
 * Bit flags for resizing the signature image; every value is a distinct power of two, so options
 * can be OR-ed together.
 */
using System;

namespace Sig.DeviceAPI
{
    [Flags]
    public enum ResizeOptions
    {
        None = 0,
        Crop = 1,
        Stretch = 2,
        KeepAspectRatio = 4,
        EmbedIntoSignBackground = 8,
        Smart = 16,
    }
}
