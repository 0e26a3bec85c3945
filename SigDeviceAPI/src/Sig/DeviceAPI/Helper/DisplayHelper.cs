/*
 * Reads display geometry from a driver's optional device properties: pixel dimensions, physical
 * size in millimetres, millimetres per pixel, and the area left beside the button bar. Every
 * lookup is a LanguageExt Option, so a null DeviceProperties or a missing value becomes None. The
 * public variants turn None into (0, 0). Width and height are swapped when the display is rotated
 * by 90 or 270 degrees. Millimetres per pixel divides the two pairs component by component, and
 * both pairs are swapped by the same rule.
 */
using System.Linq;
using LanguageExt;

using Sig.DeviceCom;

using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Helper;

public class DisplayHelper
{
    internal static bool IsPortraitOrientation(DisplayOrientation orientation)
    => DisplayOrientation.DEG_90 == orientation || DisplayOrientation.DEG_270 == orientation;

    internal static LanguageExt.Option<DisplayOrientation> GetDisplayOrientation(IDriver driver)
    => Optional(driver.DeviceProperties?.Status.DisplayOrientation);

    /// <summary>
    /// Swaps only when the orientation is known to be portrait. For example, (800, 480) at DEG_90
    /// becomes (480, 800), while a missing orientation keeps (800, 480).
    /// </summary>
    internal static (T a, T b) SwapIfPortrait<T>(IDriver driver, (T a, T b) tup) =>
        (IsPortrait(driver)) ? (tup.b, tup.a) : tup;

    /// <summary>
    /// An absent orientation counts as landscape, so nothing is swapped.
    /// </summary>
    private static bool IsPortrait(IDriver driver)
    => GetDisplayOrientation(driver).Map(IsPortraitOrientation).IfNone(false);

    internal static LanguageExt.Option<double> GetDisplayWidthInmm(IDriver driver)
    => Optional(driver.DeviceProperties?.Hardware.DisplayWidthInmm);

    internal static LanguageExt.Option<double> GetDisplayHeightInmm(IDriver driver)
    => Optional(driver.DeviceProperties?.Hardware.DisplayHeightInmm);

    /// <summary>
    /// This is None unless both the width and the height are present.
    /// </summary>
    internal static LanguageExt.Option<(double width, double height)> GetDisplaySizeInMm(IDriver driver)
    => GetDisplayWidthInmm(driver).SelectMany(
        displayWidthInMm => GetDisplayHeightInmm(driver),
        (displayWidthInMm, displayHeightInMm) => SwapIfPortrait(driver, (displayWidthInMm, displayHeightInMm))
    );

    public static (double width, double height) GetPixelSize(IDriver driver) =>
        GetPixelSizeOpt(driver).IfNone((0, 0));

    /// <summary>
    /// Example: 800x480 pixels and 152.0x91.2 mm give (0.19, 0.19) mm per pixel. The division is in
    /// double, so a zero pixel count yields infinity or NaN instead of throwing.
    /// </summary>
    internal static LanguageExt.Option<(double width, double height)> GetPixelSizeOpt(IDriver driver)
    {
        var displaySize = GetDisplaySizeOpt(driver);
        return displaySize.SelectMany(
            displaySize => GetDisplaySizeInMm(driver),
            (displaySize, displaySize_mm) => (displaySize_mm.width / displaySize.width, displaySize_mm.height / displaySize.height)
        );
    }

    public static (int width, int height) GetDisplaySize(IDriver driver) => GetDisplaySizeOpt(driver).IfNone((0, 0));

    internal static LanguageExt.Option<(int width, int height)> GetDisplaySizeOpt(IDriver driver)
        => Optional(driver.DeviceProperties?.Hardware.DisplayWidth).SelectMany(
            displayWidth => Optional(driver.DeviceProperties?.Hardware.DisplayHeight),
            (displayWidth, displayHeight) => SwapIfPortrait(driver, (displayWidth, displayHeight))
        );

    /// <summary>
    /// The result is (DisplayHeight, DisplayWidthSansButtonBar) in that order, whatever the lambda
    /// parameter names suggest. No orientation swap is applied here.
    /// </summary>
    private static LanguageExt.Option<(int width, int height)> GetPortraitAreaSansBarOpt(IDriver driver)
        => Optional(driver.DeviceProperties?.Hardware.DisplayHeight).SelectMany(
                width => Optional(driver.DeviceProperties?.Hardware.DisplayWidthSansButtonBar),
                (width, height) => (width, height)
            );
    
    private static (int width, int height) GetPortraitAreaSansBar(IDriver driver) => GetPortraitAreaSansBarOpt(driver).IfNone((0, 0));

    /// <summary>
    /// The result is (DisplayWidthSansButtonBar, DisplayHeight), with no swap applied.
    /// </summary>
    private static LanguageExt.Option<(int width, int height)> GetLandscapeAreaSansBarOpt(IDriver driver)
        => Optional(driver.DeviceProperties?.Hardware.DisplayWidthSansButtonBar).SelectMany(
                width => Optional(driver.DeviceProperties?.Hardware.DisplayHeight),
                (width, height) => (width, height)
            );
    
    private static (int width, int height) GetLandscapeAreaSansBar(IDriver driver) => GetLandscapeAreaSansBarOpt(driver).IfNone((0, 0));

    /// <summary>
    /// The orientation chooses which pairing is read. It returns (0, 0) if either value is missing.
    /// </summary>
    public static (int width, int height) GetDisplaySizeSansBar(IDriver driver)
    {
        if (!IsPortrait(driver)) // landscape only for old sig devices.
        {
            return GetLandscapeAreaSansBar(driver);
        }
        return GetPortraitAreaSansBar(driver);
    }

    /// <summary>
    /// This matches GetDisplaySizeSansBar but keeps None instead of falling back to (0, 0).
    /// </summary>
    internal static LanguageExt.Option<(int width, int height)> GetDisplaySizeSansBarOpt(IDriver driver)
    {
        if (!IsPortrait(driver)) // landscape only for old sig devices.
        {
            return GetLandscapeAreaSansBarOpt(driver);
        }
        return GetPortraitAreaSansBarOpt(driver);
    }
}
