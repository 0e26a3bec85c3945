/*
 * Wraps a pinned Int32 pixel array in a GDI+ Bitmap that uses that array as its pixel buffer.
 * Writes through SetPixel therefore show up in Bitmap without any copying.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Sig.Driver
{
    class DirectBitmap : IDisposable, IDirectBitmap
    {
        public Bitmap Bitmap { get; private set; }
        public Int32[] Bits { get; private set; }
        public bool Disposed { get; private set; }
        public Int32 Height { get; private set; }
        public Int32 Width { get; private set; }

        protected GCHandle BitsHandle { get; private set; }

        public DirectBitmap(int width, int height)
        {
            Width = width;
            Height = height;
            Bits = new Int32[width * height];
            // Pinning keeps the array from moving, which the Bitmap's raw pointer needs for its
            // whole lifetime.
            BitsHandle = GCHandle.Alloc((object)this.Bits, GCHandleType.Pinned);

            // A stride of width * 4 means one Int32 per pixel with no row padding.
            Bitmap = new Bitmap(
                width,
                height,
                width * 4,
                PixelFormat.Format32bppPArgb,
                BitsHandle.AddrOfPinnedObject());
        }

        public void SetPixel(int x, int y, Color colour)
        {
            // The index is row-major: with Width 400, pixel (3,2) is Bits[803].
            var index = x + (y * Width);
            var col = colour.ToArgb();

            Bits[index] = col;
        }

        public Color GetPixel(int x, int y)
        {
            var index = x + (y * Width);
            var col = Bits[index];
            return Color.FromArgb(col);
        }

        public void Dispose()
        {
            if (Disposed)
                return;
            Disposed = true;
            // The Bitmap is disposed before the handle is freed because it points into the pinned
            // array. Repeat calls return early through Disposed.
            Bitmap.Dispose();
            BitsHandle.Free();
        }
    }
}
