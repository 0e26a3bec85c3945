using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using LanguageExt;
using SkiaSharp;

namespace Sig.DeviceAPI.Internal.RLE;

/// <summary>
/// Encoder for the 2-bits-per-pixel palette format: maps pixels to palette indices, packs four per
/// byte, and run-length encodes the bytes.
/// </summary>
internal static class SOILoResBPP {

	#region Constants

	private const TSoiColorFormat pixelFormat = TSoiColorFormat.SOIIHT_2BPP;

	/// <summary>
	/// A pixel byte value that signifies more data to come - containing length of repetitions to come.
	/// </summary>
	internal const ushort SOI_8BIT_rleIndicator = 0xA5;
	/// <summary>
	/// A colour palette for level 15 2BPP light mode, native device bitmaps and sign button fields.
	/// </summary>
	internal static List<byte> colorPalettesG15 = new List<byte> {
		0x10,0x00,0x1F,0x0b
	};

	#endregion

	#region Sizing

	internal static long
		CalculateDecodedLength(SKImage
			image) {
		// A worst-case decoded size: 255 bytes plus two bytes per pixel. For example, a 100x50
		// image gives 255 + 10000 = 10255.
		var tmpVar = 255 +
        2 * image.Width *
        image.Height;
        return tmpVar;
    }
	
	#endregion

	#region RLE Encode Helper Functions

	static bool Differ(ushort pixel, ushort otherPixel) => pixel != otherPixel;

	/// <summary>
	/// The number of repetitions must fit in one control byte.
	/// </summary>
	/// <param name="repetitions"></param>
	/// <returns></returns>
	static bool ReachedMaxRepetitions(ushort repetitions) => 0xFF <= repetitions;

	static bool BelowMinRepetitions(ushort curPixelRepititions) => curPixelRepititions < 4;

	static bool AboveMinRepetitions(ushort curPixelRepititions) => !BelowMinRepetitions(curPixelRepititions);

	static bool DifferentAboveMinRepetitions(ushort repetitions, ushort prevPixel, ushort nextPixel) => Differ(prevPixel, nextPixel) && AboveMinRepetitions(repetitions);

	static bool DifferentBelowMinRepetitions(ushort repetitions, ushort prevPixel, ushort nextPixel) => Differ(prevPixel, nextPixel) && BelowMinRepetitions(repetitions);

	#endregion

	#region Color Conversion

	/// <summary>
	/// Encodes the red, green and blue color values as a 16 bit color format 565.
	/// </summary>
	/// <param name="red"> RGB pixel red component (0-255).</param>
	/// <param name="green">RGB pixel green component (0-255).</param>
	/// <param name="blue">RGB pixel blue component (0-255).</param>
	/// <returns>RGB pixel in 2BPP format.</returns>
	internal static byte GetRGB221(int red, int green, int blue) {
		// This keeps 2 bits of red, 2 of green and 1 of blue. For example, (255, 255, 255) gives 3
		// | 12 | 16 = 0x1F.
		red >>= 6;
		green >>= 6;
		blue >>= 7;
		return (byte)(red | (green << 2) | (blue << 4));
	}

	internal static byte GetRGB221(this SKColor color) {
		return GetRGB221(color.Red, color.Green, color.Blue);
	}
	#endregion

	#region Run-Length Encoding

	internal static void RleWrite(byte[] soibytes, Action<ushort> writeAction) {
		void writeByte(ushort number) {
			writeAction(number);
		}

		void writeRepeatedPrevPixel(ushort repetitions, ushort prevPixel) {
			writeByte(SOI_8BIT_rleIndicator);
			writeByte(repetitions);
			writeByte(prevPixel);
		}

		void writeExplicitPrevPixels(ushort repetitions, ushort prevPixel) {
			for (var i = 0; i < repetitions; i++) {
				// A literal byte equal to the run marker would be read as the start of a run, so
				// it is escaped as marker, count 1, value.
				if (prevPixel == SOI_8BIT_rleIndicator) {
					writeByte(SOI_8BIT_rleIndicator);
					writeByte(0x01);
				}
				writeByte(prevPixel);
			}
		}

		var data = soibytes.ToList();
		ushort repetitions = 0;
		// With empty input this uses 0, and the final write still emits a run of one zero byte.
		ushort prevPixel = data.FirstOrDefault();
		foreach (var incomingPixel in data.Skip(1)) {
			var nextPixel = (ushort)(incomingPixel);
			repetitions++;
			// Runs shorter than 4 are written literally, since a marker, count and value triple
			// takes 3 bytes.
			if (DifferentBelowMinRepetitions(repetitions, prevPixel, nextPixel)) {
				writeExplicitPrevPixels(repetitions, prevPixel);
			} else if (DifferentAboveMinRepetitions(repetitions, prevPixel, nextPixel) || ReachedMaxRepetitions(repetitions)) {
				writeRepeatedPrevPixel(repetitions, prevPixel);
			}
			else {
				continue;
			}
			repetitions = 0;
			prevPixel = nextPixel;
		}
		// This flushes the run still pending after the loop, counting the last pixel.
		writeRepeatedPrevPixel(++repetitions, prevPixel);
	}

	#endregion

	#region Serialization

	internal static void SoiEncode(MemoryStream stream, SKImage image) {
		// Only the low byte of each value is written. The count never goes above 255 and the
		// values come from bytes, so nothing is lost.
		void writeAction(ushort number) => stream.Write(BitConverter.GetBytes(number), 0, 1);

		RleWrite(GetRGB221bytes(image.ToRasterImage(true).PeekPixels()), writeAction);
	}

	/// <summary>
	/// Encodes a 4-color 2bpp bitmap to a list of bytes.
	/// </summary>
	/// <param name="bitmap">Bitmap to convert.</param>
	/// <returns>Byte array containing the SOI contents of the bitmap.</returns>
	static byte[] GetRGB221bytes(SKPixmap bitmap) {
		int GetPaletteIndex(int rgb221pix) {
			return colorPalettesG15.FindIndex(x => x == rgb221pix);
		}
		byte MaxPixelBitPos = 8;

		byte tBitPos = 0;
		int tPixel = 0;
		var rgb221bitmap = new List<byte>();
		for (var y = 0; y < bitmap.Height; y++) {
			for (var x = 0; x < bitmap.Width; x++) {
				rgb221bitmap.Add(GetRGB221(bitmap.GetPixelColor(x,y)));
			}
		}

		var outBytes = new List<byte>();
		foreach (var bp in rgb221bitmap) {
			var index = GetPaletteIndex((int)bp);
			// Colours not in the palette fall back to the index of 0x10 from the palette, which is
			// 0.
			if (index < 0) {
				index =  GetPaletteIndex(0);
			}
			// The first pixel goes in the lowest two bits of each output byte.
			tPixel |= (index << tBitPos);
			tBitPos += 2;
			// A full byte is written once four pixels have been packed.
			if (tBitPos >= MaxPixelBitPos) {
				outBytes.Add((byte)(tPixel));
				tPixel = 0;
				tBitPos = 0;
			}
		}
		if (tBitPos > 0) {
			outBytes.Add((byte)(tPixel));
		}
		return outBytes.ToArray();
	}
	
	/// <summary>
	/// Encode a bitmap to a MemoryStream for bulk transfer, compressing if possible.
	/// </summary>
	/// <param name="image">Bitmap to transfer.</param>
	/// <param name="transparentColor">An optional color to treat as transparent</param>
	/// <param name="orientation">An optional orientation to use with the SOI header.</param>
	/// <returns>A MemoryStream containing the bitmap and header for transfer.</returns>
	internal static MemoryStream SoiEncode(SKImage image, Option<SKColor> transparentColor,
		Option<DisplayOrientation> orientation) {
		var width = image.Width;
		var height = image.Height;
		var stream = new MemoryStream();
		SoiEncode(stream, image);
		var headerStream = GetSoiHeaders.GetHeader(TSoiColorFormat.SOIIHT_2BPP, width, height, transparentColor, orientation);
		// The encoded body is appended after the header, and the combined stream is left
		// positioned at its end.
		headerStream.Write(stream.ToArray(),0, stream.ToArray().Length);
		return headerStream;
	}

	#endregion
	
}
