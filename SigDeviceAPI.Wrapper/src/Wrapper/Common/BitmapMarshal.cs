/*
 * Moves images between bitmaps, memory streams and length-prefixed unmanaged byte arrays, turning
 * any exception or empty input into None.
 */
using System.IO;
using LanguageExt;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using static LanguageExt.Prelude;
using static Sig.Wrapper.Common.ByteMarshal;
using static Sig.Wrapper.Common.F;
using static Sig.Wrapper.Common.StringMarshal;

namespace Sig.Wrapper.Common
{
    public static class BitmapMarshal
    {
        /// <summary>
        /// Any exception from the Bitmap constructor becomes None.
        /// </summary>
        public static Option<Bitmap> ToBitmap(MemoryStream stream) =>
            TryOption(() => new Bitmap(stream)).ToOption();
        public static Option<MemoryStream> ToMemoryStreamPng(Bitmap bitmap) =>
            TryOption(() => {
                MemoryStream stream = new();
                bitmap.Save(stream, ImageFormat.Png);
                return stream;
            }).ToOption();

        /// <summary>
        /// None when the pointer is zero or the stored length is not positive; otherwise the bytes
        /// are copied out before decoding.
        /// </summary>
        public static Option<Bitmap> ToBitmapFromLengthPrefixedImage(IntPtr image) =>
            FromLengthPrefixedHArray(image)
                .Bind(octets => ToBitmap(ToMemoryStream(octets)));
    }
}
