using System;
using LanguageExt;
using SkiaSharp;
using static LanguageExt.Prelude;

namespace Sig.DeviceAPI.Internal.RLE;

/// <summary>
/// Shared helpers for the encoded bitmap format: header sizing, encoded-length arithmetic and
/// 16-bit 565 colour conversion.
/// </summary>
internal static class Codec {

	internal const ushort SOI_16BIT_rleIndicator = 0xCAFE;

	/// <summary>
	/// Only the 90 and 270 degree orientations map to a header value; every other orientation gives
	/// None.
	/// </summary>
	internal static Option<int> ConvertToSOIOrientation(DisplayOrientation orientation) {
		return orientation switch {
			DisplayOrientation.DEG_90 => Some(1),
			DisplayOrientation.DEG_270 => Some(3),
			_ => None
		};
	}

	///<summary>
	/// The size of the bitmap header in bytes.
	///</summary>
	///<param name="transparentColor">An optional parameter to set the color to be changed to transparent in the device.</param>
	///<param name="orientation">An optional paramenter to indicate the orientation of the bitmap, 0 (degrees) being the default.</param>
	internal static long GetHeaderSize(Option<SKColor> transparentColor, Option<DisplayOrientation> orientation) {

		// A 16-bit dummy bitmap is enough to compute the size of the header
		var headersize = GetSoiHeaders
			.GetHeader(TSoiColorFormat.SOIIHT_16BPPBGR565, 123, 456, transparentColor, orientation)
			.Length;
		// The header length depends only on the format and the optional fields, so the dummy
		// 123x456 dimensions do not change it.
		return headersize;
	}

	///<summary>
	/// Calculate the number of bytes in the encoded bitmap.
	///</summary>
	///<param name="calcContentLength">Calculates the decoded bitmap size (only the contents, not the header). None indicates failed calculation.</param>
	///<param name="calcHeaderSize">Calculates the encoded SOI header size (only the header parameters, not the bitmap).</param>
	///<returns>The size of the encoded bitmap in RAM. None indicates failed calculation.</returns>
	internal static Option<long> CalculateEncodedLength(
		Func<Option<long>> calcContentLength, Func<long> calcHeaderSize) {
		// If the content length cannot be calculated, the header size is never computed and the
		// result is None.
		return calcContentLength().Map(size => size + calcHeaderSize());
	}

	/// <summary>
	/// Encodes the red, green and blue color values as a 16 bit color format 565.
	/// </summary>
	/// <param name="red"> RGB pixel red component (0-255).</param>
	/// <param name="green">RGB pixel green component (0-255).</param>
	/// <param name="blue">RGB pixel blue component (0-255).</param>
	/// <returns>RGB pixel in 565 format.</returns>
	internal static ushort GetRGB565(int red, int green, int blue) {
		// Blue goes in the top five bits and red in the bottom five, so the field order is the
		// reverse of the name. For example, (255, 0, 0) gives 0x001F.
		return (ushort)(((blue & 0xF8) << 8) | ((green & 0xFC) << 3) | ((red & 0xF8) >> 3));
	}
	/// <summary>
	/// Returns a byte array containing ARGB byte fields.
	/// </summary>
	/// <param name="rgb565pixel"> ARGB16 format.</param>
	/// <returns>ARGB.</returns>
	internal static byte[] GetARGBFromRGB565(ushort rgb565pixel) {
		var alpha = (byte)0xFF;
		var RGB565RedMask = (ushort)0xF800;
		var RGB565GreenMask = (ushort)0x07E0;
		var RGB565BlueMask = (ushort)0x1F;
		var blue = (int)rgb565pixel & RGB565BlueMask;
		var green = ((int)rgb565pixel & RGB565GreenMask) >> 5;
		var red = ((int)rgb565pixel & RGB565RedMask) >> 11;
		// This scales a 5-bit channel to 0-255 with rounding, so 31 becomes 255 and 0 stays 0.
		// Green uses 63 because it has six bits.
		var b = (byte)((blue * 255 + 15) / 31);
		var g = (byte)((green * 255 + 31) / 63);
		var r = (byte)((red * 255 + 15) / 31);
		// Red is read from the top bits here, while GetRGB565 puts blue there, so a round trip
		// through both swaps red and blue.
		return new byte[] { r, g, b, alpha };
	}

	internal static int GetARGBFromRGB565AsInt(ushort rgb565pixel) {
		// The bytes r, g, b, alpha are read as a little-endian int, so the result's bytes are
		// alpha in the high byte, then b, g, r.
		return BitConverter.ToInt32(GetARGBFromRGB565(rgb565pixel), 0);
	}

	/// <summary>
	/// Returns an SKColor containgin ARGB byte fields.
	/// </summary>
	/// <param name="rgb565Black"> ARGB16 format.</param>
	/// <returns>SKColor.</returns>
	internal static SKColor GetSKColorFromRGB565(ushort rgb565Black) {
		return new SKColor((uint)GetARGBFromRGB565AsInt((ushort)rgb565Black));
	}
}
