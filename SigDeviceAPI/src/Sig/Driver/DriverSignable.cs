/*
 * Declares a dialog contract whose Show returns a DeviceAPI error code, and a bitmap wrapper with
 * size and per-pixel access.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Sig.Driver
{
    internal interface DriverCertDialog
    {
        DeviceAPI.Error Show();
    }

    internal interface IDirectBitmap
    {
        Bitmap Bitmap { get; }

        int Width { get; }
        int Height { get; }

        Color GetPixel(int x, int y);
        void SetPixel(int x, int y, Color colour);
    }
}
