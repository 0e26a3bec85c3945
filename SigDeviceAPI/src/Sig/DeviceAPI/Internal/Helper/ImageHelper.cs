using LanguageExt;
using SkiaSharp;

namespace Sig.DeviceAPI.Internal.Helper;

internal static class ImageHelper
{
    internal static SKImage FlushSnapshot(SKSurface surface)
    {
        surface.Canvas.Flush();
        return surface.Snapshot();
    }

    /// <summary>
    /// Fits the image into exactly width x height: the aspect ratio is kept and the image centred
    /// on a transparent canvas. A size below one returns the same instance.
    /// </summary>
    internal static SKImage SmartResize(this SKImage image, int width, int height) =>
        width < 1 || height < 1
            ? image
            : EmbedAligned(new SKSizeI(width, height), image.ResizeKeepingAspectRatio(width, height), Alignments.Centered, Prelude.None);

    /// <summary>
    /// Starts centred; the flags then move the image to an edge, Left after Right and Top after
    /// Bottom, as in BitmapHelper.EmbedAligned.
    /// </summary>
    internal static SKImage EmbedAligned(SKSizeI size, SKImage foreground, Alignments alignment, Option<SKColor> background)
    {
        int x = size.Width / 2 - foreground.Width / 2, y = size.Height / 2 - foreground.Height / 2;
        if ((alignment & Alignments.Right) != 0) x = size.Width - foreground.Width;
        if ((alignment & Alignments.Left) != 0) x = 0;
        if ((alignment & Alignments.Bottom) != 0) y = size.Height - foreground.Height;
        if ((alignment & Alignments.Top) != 0) y = 0;

        using var surface = SKSurface.Create(new SKImageInfo(size.Width, size.Height));
        surface.Canvas.Clear(background.IfNone(SKColors.Transparent));
        surface.Canvas.DrawImage(foreground, x, y);
        return FlushSnapshot(surface);
    }
}

internal static class EmbedIntoBorder
{
    /// <summary>
    /// The signature, fitted by aspect ratio and centred, drawn over the background image; the
    /// result has the background's size.
    /// </summary>
    internal static SKImage EmbedSignature(SKImage signature, SKImage border)
    {
        var fitted = signature.ResizeKeepingAspectRatio(border.Width, border.Height);
        using var surface = SKSurface.Create(new SKImageInfo(border.Width, border.Height));
        surface.Canvas.DrawImage(border, 0, 0);
        surface.Canvas.DrawImage(fitted, (border.Width - fitted.Width) / 2, (border.Height - fitted.Height) / 2);
        return ImageHelper.FlushSnapshot(surface);
    }
}
