using SkiaSharp;

namespace Sig.DeviceAPI.Internal.Helper;

internal static class DemoStamper
{
    private const string demoText = "demo version";
    private const float thisSizeIsGoodForReadingOnTablets = 6;

    /// <summary>
    /// Red "demo version" text in the upper quarter of a copy of the image; the font shrinks from
    /// a quarter of the height until the text fits, but not below 6.
    /// </summary>
    internal static SKImage Stamp(SKImage signImage)
    {
        using var surface = SKSurface.Create(new SKImageInfo(signImage.Width, signImage.Height));
        using var paint = new SKPaint { Color = SKColors.Red, IsAntialias = true, TextSize = signImage.Height / 4f };
        while (paint.TextSize > thisSizeIsGoodForReadingOnTablets
               && (paint.MeasureText(demoText) > signImage.Width || paint.FontSpacing > signImage.Height / 4f))
            paint.TextSize -= 1;

        surface.Canvas.DrawImage(signImage, 0, 0);
        surface.Canvas.DrawText(demoText, 0, -paint.FontMetrics.Ascent, paint);
        return ImageHelper.FlushSnapshot(surface);
    }
}
