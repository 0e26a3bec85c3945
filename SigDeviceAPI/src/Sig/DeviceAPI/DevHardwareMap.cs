/*
 * Turns a ProductId into a DevHardware value holding the display size in pixels and millimetres,
 * the display area left after a button bar is removed, and the touch digitizer range. Get fills
 * one fresh DevHardware in a single switch. Several ids share one case block, so they get
 * identical values. A touch range of zero is set for devices that have no touch input. The
 * obsolete DevPropertyHelper only carries a DevHardware field.
 */
using Sig.DeviceAPI.Internal;

namespace Sig.DeviceAPI
{
    /// <summary>
    /// Maps the ProductId to the hardware specific dimensions
    /// </summary>
    internal static class DevHardwareMap
    {
        /// <summary>
        /// extracts the devHardware specific dimensions from ProductId
        /// </summary>
        /// <param name="productID">can be found in Dev.Product.DevInfoProductId</param>
        /// <returns>Struct with the hardware specific dimensions</returns>
        internal static DevHardware Get(ProductId productID)
        {
            // The switch has no default branch, so a ProductId not named in any case falls through
            // untouched. The caller then gets this value as constructed, with none of the fields
            // below set.
            var devHardware = new DevHardware();
            switch (productID)
            {
                // Touch width is derived from the pixel width, 2 * 1549 = 3098, while touch height
                // is fixed at 825. The touch grid is therefore not the same multiple of the
                // display in both axes.
                case ProductId.naturaSign_Standard_1:                                   // Natura Sign Standard - Small   
                    {
                        devHardware.DispWidth = 1549;
                        devHardware.DispHeight = 412;
                        devHardware.DispWidthInmm = 98.38;
                        devHardware.DispHeightInmm = 26.22;
                        // No button bar here, so the usable area equals the full display. Only the
                        // two larger Dura groups further down subtract a bar.
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight;
                        devHardware.TouchWidth = (int)(2 * devHardware.DispWidth);
                        devHardware.TouchHeight = 825;

                        break;
                    }

                // Same millimetre size as the case above but a much coarser pixel grid: 240 x 64
                // against 1549 x 412. Touch is zeroed.
                case ProductId.naturaSign_Standard_2:                                   // Natura Sign Standard - Small  YELLOW Display
                    {
                        devHardware.DispWidth = 240;
                        devHardware.DispHeight = 64;
                        devHardware.DispWidthInmm = 98.38;
                        devHardware.DispHeightInmm = 26.22;
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight;
                        devHardware.TouchWidth = 0;
                        devHardware.TouchHeight = 0;

                        break;
                    }

                
            // Ids stacked on one block share every value, so adding an id to a group gives it
            // exactly these dimensions. The touch range is 4095 in both axes, independent of the
            // 640 x 480 pixels.
            case ProductId.naturaSign_Colour:                                       // Natura Signo - Colour
                case ProductId.naturaSign_Biometric_5_6:                                // Natura Signo Biometric 5.6
                    {
                        devHardware.DispWidth = 640;
                        devHardware.DispHeight = 480;
                        devHardware.DispWidthInmm = 112.896;
                        devHardware.DispHeightInmm = 84.672;
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight;
                        devHardware.TouchWidth = 4095;
                        devHardware.TouchHeight = 4095;

                        break;
                    }

                
            case ProductId.naturaSign_Mobile:                                       // Natura Sign Mobile
            case ProductId.naturaSign_Biometric_4_5:                                // Natura Sign Biometric 4.5 Colour
                    {
                        devHardware.DispWidth = 320;
                        devHardware.DispHeight = 160;
                        devHardware.DispWidthInmm = 92.79;
                        devHardware.DispHeightInmm = 52.79;
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight;
                        devHardware.TouchWidth = 0;                        // Not supported (Biometrics-issue)
                        devHardware.TouchHeight = 0;                       // Not supported (Biometrics-issue)

                        break;
                    }

                
            // Pixel and millimetre values match the last group below. Only the touch range
            // differs: zero here, 9600 x 5400 there.
            case ProductId.naturaSign_Comfort:                                      // Natura Sign Comfort
            case ProductId.naturaSign_Flawless:                                     // Natura Sign Flawless
                    {
                        devHardware.DispWidth = 480;
                        devHardware.DispHeight = 272;
                        devHardware.DispWidthInmm = 95.04;
                        devHardware.DispHeightInmm = 53.856;
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight;
                        devHardware.TouchWidth = 0;                        // Not supported (Biometrics-issue)
                        devHardware.TouchHeight = 0;                       // Not supported (Biometrics-issue)

                        break;
                    }

                
            case ProductId.naturaSign_Classic:                                      // Natura Sign Classic
            case ProductId.naturaSign_Biometric_4_0:                                // Natura Sign Biometric 4.0 Black&White
                    {
                        devHardware.DispWidth = 320;
                        devHardware.DispHeight = 85;
                        devHardware.DispWidthInmm = 95.99;
                        devHardware.DispHeightInmm = 25.49;
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight;
                        devHardware.TouchWidth = 0;                        // Not supported (Biometrics-issue)
                        devHardware.TouchHeight = 0;                       // Not supported (Biometrics-issue)

                        break;
                    }

                
            // Three ids share this block.
            case ProductId.duraSign_Universal:                                      // Dura Sign Universal
            case ProductId.duraSign_Brilliance:                                     // Dura Sign Brilliance
            case ProductId.duraSign_Biometric_5_0:                                  // DuraSign Biometric 5.0
                    {
                        devHardware.DispWidth = 800;
                        devHardware.DispHeight = 480;
                        devHardware.DispWidthInmm = 108.0;
                        devHardware.DispHeightInmm = 64.8;
                        // A 70-pixel bar is taken off the width only, leaving 800 - 70 = 730
                        // usable pixels. The height stays at 480.
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth - 70;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight;
                        devHardware.TouchWidth = 10206;
                        devHardware.TouchHeight = 7422;

                        break;
                    }

                
            case ProductId.duraSign_10_0:                                           // Dura Sign 10.0
            case ProductId.duraSign_Biometric_10_0:                                 // Dura Sign 10.0 Biometric
                    {
                        devHardware.DispWidth = 1024;
                        devHardware.DispHeight = 600;
                        devHardware.DispWidthInmm = 222.72;
                        devHardware.DispHeightInmm = 125.28;
                        // Unlike the group above, 79 pixels are removed from both axes: 1024 - 79
                        // = 945 wide and 600 - 79 = 521 high.
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth - 79;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight - 79;
                        devHardware.TouchWidth = 21780;
                        devHardware.TouchHeight = 12780;

                        break;
                    }

                
            case ProductId.duraSign_Mobile:                                         // Dura Sign Mobile
            case ProductId.duraSign_Mobile_Biometric:                               // Dura Sign Mobile Biometric
                    {
                        devHardware.DispWidth = 480;
                        devHardware.DispHeight = 272;
                        devHardware.DispWidthInmm = 95.04;
                        devHardware.DispHeightInmm = 53.856;
                        devHardware.DispWidthSansButtonBar = devHardware.DispWidth;
                        devHardware.DispHeightSansButtonBar = devHardware.DispHeight;
                        // The touch grid is 20 times the pixel grid in both axes: 480 * 20 = 9600
                        // and 272 * 20 = 5440. The height is set to 5400, not 5440.
                        devHardware.TouchWidth = 9600;
                        devHardware.TouchHeight = 5400;

                        break;
                    }
            }

            return devHardware;
        }
    }

    /// <summary>
    /// The constructor is internal, so code outside this assembly can receive a DevPropertyHelper
    /// but not create one. Its DevHardware field is public and writable.
    /// </summary>
    [Obsolete("Might be removed in the next major version.")]
    public class DevPropertyHelper
    {
        public DevHardware DevHardware;

        internal DevPropertyHelper()
        {
        }
    }
}
