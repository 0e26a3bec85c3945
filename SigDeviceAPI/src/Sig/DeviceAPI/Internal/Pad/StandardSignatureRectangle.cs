/*
 * Gives the fixed signature-rectangle layout for each known pad generation, along with the size of
 * the area above it. Generation 13 depends on the display orientation. For each generation, the
 * second argument of the rectangle equals the height of the area above it, so the two methods must
 * be changed together.
 */
using LanguageExt;
using Sig.DeviceAPI.Helper;
using Sig.DeviceCom;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.Pad
{
    static class StandardSignatureRectangle
    {
        /// <summary>
        /// Unknown generations, and generation 13 with an unreadable orientation, yield None.
        /// </summary>
        internal static Option<(int width, int height)> GetAreaAboveStandardSignatureRectangle(this Sig.DeviceCom.Device device) =>
            device.Generation()
                .Bind(gen => gen switch
                {
                    6 => Some((width: 640, height: 310)),
                    12 => Some((width: 730, height: 272)),
                    13 => from orientation in device.GetOrientation()
                          select DisplayHelper.IsPortraitOrientation(orientation)
                                ? (width: 600, height: 561)
                                : (width: 945, height: 290),
                    _ => None
                });

        /// <summary>
        /// Unknown generations fall back to the full rectangle. Generation 13 still yields None
        /// when its orientation can't be read.
        /// </summary>
        internal static Option<SetSignRectangle> GetStandardSignatureRectangle(this Sig.DeviceCom.Device device) =>
            device.Generation()
                .Bind(gen => gen switch
                {
                    6 => Some(SetSignRectangle.Of(0, 310, 640, 170)),
                    12 => Some(SetSignRectangle.Of(0, 272, 730, 208)),
                    13 => from orientation in device.GetOrientation()
                          select DisplayHelper.IsPortraitOrientation(orientation)
                                ? SetSignRectangle.Of(0, 561, 600, 382)
                                : SetSignRectangle.Of(40, 290, 866, 276),
                    _ => Some(SetSignRectangle.Full())
                });
    }
}
