/*
 * Contract that takes THIDReport03 packets and exposes full and cropped signature bitmaps, redraw
 * and change-raising calls, and drawing settings.
 */
using System.Drawing;

namespace Sig.Driver;

internal interface ImageProcessor
{
    // Packet processing
    int ProcessBiometricImage(THIDReport03 r);

    // Images
    Bitmap SignatureImage      { get; }
    Bitmap CroppedSignatureImage { get; }

    // Drawing
    void Redraw();
    void RaiseSignImgChanged();

    // Properties
    double RadialFactor { get; set; }
    Color  LineColor    { get; set; }
}
