/*
 * Holds a name with a vertical position and height set by the constructor.
 */
using SkiaSharp;

namespace Sig.DeviceAPI.Internal.Pad;

internal class ButtonRendered {
	internal string Name;
	internal int Y;
	internal int Height;

	internal ButtonRendered(string N, int y, int h) {
		Name = N;
		Y = y;
		Height = h;
	}
}
