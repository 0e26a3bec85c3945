using System.Drawing;

namespace Sig.DeviceAPI
{
    /// <summary>
    /// These options will apply when reading an image containing the user's signature e.g. <see cref="IDriver.ReadSignatureImage(int, int, out Bitmap)"/>
    /// and  <see cref="IDriver.ReadSignatureImage(int, int, string)"/>.
    /// </summary>
    public interface IReadSignatureImageOptions
    {
        
        /// <summary>
        /// Line width of the signature (pen width), if applicable.
        /// When using the Estimated filter the line width will automatically be calculated to match the original look of the signature on the pad.
        /// </summary>
        double LineWidth { get; set; }
        
        /// <summary>
        /// Color of the pen (line color).
        /// </summary>
        Color LineColor { get; set; }

        /// <summary>
        /// Background color of the image.
        /// </summary>
        Color BackgroundColor { get; set; }

        /// <summary>
        /// <para>This allows setting up a size´s look, if it differs from the ´Sign Rectangle Area´, that is e.g. defined by <see cref="IDriver.SetSignatureRectangle(int, int, int, int, object)"/>.</para>
        /// <para>With <see cref="ResizeOptions.Crop"/> the NQuamebex SDK will center the signature by default, use <see cref="IReadSignatureImageOptions.Alignment"/> to change that.<br />
        /// With <see cref="ResizeOptions.Stretch"/> the signature might look distorted - for a proper display of the signature use <see cref="Alignment"/>.</para>
        /// </summary>
        ResizeOptions ResizeOptions { get; set; }

        /// <summary>
        /// Sets where the signature shall be placed on its canvas. This will only make a visual difference when <see cref="IReadSignatureImageOptions.ResizeOptions"/> is set with <see cref="ResizeOptions.Crop"/>.
        /// </summary>
        Alignments Alignment { get; set; }
    }
}
