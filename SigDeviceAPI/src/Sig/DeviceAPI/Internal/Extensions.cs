using System;
using System.Drawing.Imaging;
using System.IO;
using NLog;
using SkiaSharp;
using SkiaSharp.Views.Desktop;
using Sig.DeviceAPI.Internal.Helper;

namespace Sig.DeviceAPI.Internal;

/// <summary>
/// SKImage forms of the System.Drawing helpers in Helper/BitmapHelper.cs. Each returns a new image.
/// </summary>
internal static class Extensions
{
    private static readonly Logger logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Fits the image into newWidth x newHeight by the smaller scale factor; a target below one
    /// returns the same instance.
    /// </summary>
    internal static SKImage ResizeKeepingAspectRatio(this SKImage image, int newWidth, int newHeight)
    {
        if (newWidth < 1 || newHeight < 1)
            return image;

        float percent = Math.Min((float)newWidth / image.Width, (float)newHeight / image.Height);
        return Scaled(image, (int)(percent * image.Width), (int)(percent * image.Height));
    }

    private static SKImage Scaled(SKImage image, int width, int height)
    {
        if (width < 1 || height < 1)
            return image;

        using var surface = SKSurface.Create(new SKImageInfo(width, height));
        using var paint = new SKPaint { FilterQuality = SKFilterQuality.High, IsAntialias = true };
        surface.Canvas.DrawImage(image, new SKRect(0, 0, width, height), paint);
        return ImageHelper.FlushSnapshot(surface);
    }

    /// <summary>
    /// Transparent parts take the uniform colour.
    /// </summary>
    internal static SKImage BlendWithUniformColor(this SKImage foreground, SKColor backgroundColor)
    {
        using var surface = SKSurface.Create(new SKImageInfo(foreground.Width, foreground.Height));
        surface.Canvas.Clear(backgroundColor);
        surface.Canvas.DrawImage(foreground, 0, 0);
        return ImageHelper.FlushSnapshot(surface);
    }

    /// <summary>
    /// Skia has no BMP encoder, so BMP is written through System.Drawing.
    /// </summary>
    internal static bool SaveTo(this SKImage image, SKEncodedImageFormat format, string path)
    {
        try
        {
            using var data = image.Encode(format, 100);
            if (data != null)
            {
                using var file = File.Create(path);
                data.SaveTo(file);
                return true;
            }
            if (format != SKEncodedImageFormat.Bmp)
            {
                logger.Error("No encoder for {format}.", format);
                return false;
            }
            using var bitmap = image.ToBitmap();
            bitmap.Save(path, ImageFormat.Bmp);
            return true;
        }
        catch (Exception e)
        {
            logger.Error(e);
            return false;
        }
    }

    /// <summary>
    /// A quarter turn counter-clockwise.
    /// </summary>
    internal static SKImage Rotate90(this SKImage image) => Rotate(image, -90, 0, image.Width);

    internal static SKImage Rotate90Clockwise(this SKImage image) => Rotate(image, 90, image.Height, 0);

    private static SKImage Rotate(SKImage image, float degrees, float dx, float dy)
    {
        using var surface = SKSurface.Create(new SKImageInfo(image.Height, image.Width));
        surface.Canvas.Translate(dx, dy);
        surface.Canvas.RotateDegrees(degrees);
        surface.Canvas.DrawImage(image, 0, 0);
        return ImageHelper.FlushSnapshot(surface);
    }

    /// <summary>
    /// One byte per column of eight rows, the top row in bit 0 and a set bit for a black pixel;
    /// rows below the last whole strip are dropped. Transparent parts count as white.
    /// </summary>
    internal static byte[] BwRender(this SKImage image)
    {
        int width = image.Width, strips = image.Height / 8;
        using var bitmap = new SKBitmap(new SKImageInfo(width, image.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            canvas.DrawImage(image, 0, 0);
        }

        var result = new byte[Math.Max(320, width) * strips];
        for (int strip = 0, f = 0; strip < strips; strip++)
        {
            for (int x = 0; x < width; x++, f++)
            {
                byte lit = 0;
                for (int bit = 0; bit < 8; bit++)
                {
                    var c = bitmap.GetPixel(x, strip * 8 + bit);
                    if (0.299 * c.Red + 0.587 * c.Green + 0.114 * c.Blue >= 128)
                        lit |= (byte)(1 << bit);
                }
                result[f] = (byte)~lit;
            }
        }
        return result;
    }
}
