/*
 * Queries the pad's bitmap parameters and status to report display size, touch resolution, display
 * text and orientation. Zero sizes are replaced with a logged default of 690×184 instead of
 * failing. The BiggerThanZero helpers check that both dimensions are strictly positive, as Option
 * or Either.
 */
using System;
using SkiaSharp;
using NLog;
using LanguageExt;
using Sig.DeviceCom;
using Sig.DeviceAPI.Helper;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    internal static partial class PadDisplay
    {
        static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// A reported width or height of 0 or less is replaced by the 690×184 default. For example,
        /// 0×480 becomes 690×184. Only a failed parameter query produces an error.
        /// </summary>
        internal static Either<Error, SKSizeI> QueryBitmapSize(this Sig.DeviceCom.Device device) =>
            device.Lock(() =>
                    (from param in QueryBitmapParameter(device)
                     select new SKSizeI(param.Width, param.Height))
                     .Bind(IsSizeZeroCreateDefault)
                );

        /// <summary>
        /// Uses the touch maxima instead of the bitmap size, with the same default.
        /// </summary>
        internal static Either<Error, SKSizeI> QueryTouchResolution(this Sig.DeviceCom.Device device) =>
             device.Lock(() =>
                     (from param in QueryBitmapParameter(device)
                      select new SKSizeI(param.TouchMaxX, param.TouchMaxY))
                      .Bind(IsSizeZeroCreateDefault)
                 );
        internal static Option<(int, int)> BiggerThanZero((int width, int height) size) =>
            0 < size.width && 0 < size.height ? Some(size) : None;

        internal static Option<(double, double)> BiggerThanZero((double width, double height) size) =>
            0 < size.width && 0 < size.height ? Some(size) : None;

        /// <summary>
        /// Fails with GENERAL_FAILURE unless both dimensions are above zero.
        /// </summary>
        internal static Either<Error, SKSizeI> BiggerThanZero(SKSizeI size) =>
            BiggerThanZeroOpt(size).ToEither(Error.GENERAL_FAILURE);

        internal static Option<SKSizeI> BiggerThanZeroOpt(SKSizeI size) =>
            0 < size.Width && 0 < size.Height ? Some(size) : None;

        internal static Either<Error, SKSizeI> IsSizeZeroCreateDefault(SKSizeI size)
        {
            return (0 < size.Width && 0 < size.Height ? Some(size) : createDefaultSize())
                .ToEither(Error.SUCCESS);
        }

        static Option<SKSizeI> createDefaultSize()
        {
            logger.Error("Size returned 0. Createing Default value of width = 690 and height = 184");
            return new SKSizeI(690, 184);
        }

        internal static Either<Error, string> GetDisplaySizeAsText(this Sig.DeviceCom.Device devInfo)
        {
            // Each axis takes the larger of the bitmap and LCD values. For example, a 640×480
            // bitmap and an 800×480 LCD give "0-0-800-480-72-72".
            return from bitmapParams in QueryBitmapParameter(devInfo)
                   let bitmapWidth = bitmapParams.Width
                   let bitmapHeight = bitmapParams.Height
                   let lcdWidth = bitmapParams.WidthLCD
                   let lcdHeight = bitmapParams.HeightLCD
                   let maxWidth = Math.Max(bitmapWidth, lcdWidth)
                   let maxHeight = Math.Max(bitmapHeight, lcdHeight)
                   let displaySizeAsText = $"0-0-{maxWidth}-{maxHeight}-72-72"
                   select displaySizeAsText;
        }

        internal static Option<DisplayOrientation> GetOrientation(this Sig.DeviceCom.Device device)
        {
            lock (device.GetLock())
            {
                // The status Rotated value is cast directly to DisplayOrientation, and None comes
                // back when the status can't be read.
                return from pad_mode_status in HidCommander.GetPadStatus(device)
                       select (DisplayOrientation)pad_mode_status.Rotated;
            }
        }
    }
}
