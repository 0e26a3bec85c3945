using System;
using System.Collections.Generic;
using System.IO;

namespace Sig.DeviceAPI.Internal.RLE
{
	/// <summary>
	/// Represents the type of RLE compression. Only BI_RLE8 is used in this implementation.
	/// </summary>
	enum TCompressionType 
	{
		/// <summary>
		/// RLE 8 bit/pixel
		/// </summary>
		BI_RLE8  = 0x1, 
		
		/// <summary>
		/// RLE 4 bit/pixel, not in use
		/// </summary>
		BI_RLE4  = 0x2  
	}

	/// <summary>
	/// Represents the orientation of the image
	/// </summary>
	enum ImageRotation : int
	{
		DEG_0 = 0x00,
		DEG_90 = 0x01,
		DEG_180 = 0x02,
		DEG_270 = 0x03
	}

	/// <summary>
	/// Struct that represents the RLE Version 1
	/// </summary>
	internal struct RleCompressedBmpV1
	{
		/// <summary>
		/// SoiType, Width, Height and Mode are each written as a little-endian ushort, so widths
		/// above 65535 are truncated.
		/// </summary>
		public TSoiHeaderType SoiType;              // As specified in soi_image_format.h
		public TSoiColorFormat Mode;                // As specified in soi_image_format.h
		public int Width;
		public int Height;
		/// <summary>
		/// Written as one byte, so only 0 to 255 survive.
		/// </summary>
		public int Orientation;                     // !!! same as ImageRotation but starting at zero !!!

		/// <summary>
		/// BI_RLE8 
		/// </summary>
		public TCompressionType Compression;        // As specified in the WinBitmap - SPECIAL FOR US - our own special FIELDS
		/// <summary>
		/// These fields and Compression are set by the encoder but never written into any header
		/// here.
		/// </summary>
		public uint ColorUsed;
		public uint ColorImportant;
		/// <summary>
		/// Byte array that represents the actual image
		/// </summary>
		public List<byte> Content;

		/// <summary>
		/// Returns a Memory Stream containing, in order, the write of:
		/// <para> - SoiType
		/// <para> - Width
		/// <para> - Height
		/// <para> - Color mode
		/// </summary>
		/// <param name="soiType"> SoiType</param>
		/// <param name="width"> Width of the image</param>
		/// <param name="height"> Height of the Image</param>
		/// <param name="mode">Color mode</param>
		/// <returns> Memory Stream containing the header information in order</returns>
		public static MemoryStream GetSimpleImageHeader(TSoiHeaderType soiType, int width, int height,
			TSoiColorFormat mode)
		{
			var stream = new MemoryStream();

			// nested function that writes in Little Endian
			void writeShort(ushort number)
			{
				// BitConverter uses machine byte order, which is little-endian on the platforms
				// .NET normally runs on.
				stream.Write(BitConverter.GetBytes(number), 0, 2);
			}

			writeShort((ushort)soiType);
			writeShort((ushort)width);
			writeShort((ushort)height);
			writeShort((ushort)mode);

			return stream;
		}

		/// <summary>
		/// Extended version of the SOI Simple Image Header to notify image rotation.
		/// </summary>
		/// <param name="soiType"></param>
		/// <param name="width"> Width of the image</param>
		/// <param name="height">Height of the image</param>
		/// <param name="mode">Color mode</param>
		/// <param name="orientation"> Orientation of the image</param>
		/// <returns>Memory Stream with header information, plus orientation</returns>
		public static MemoryStream GetRotatedImageHeader(TSoiHeaderType soiType, int width, int height,
			TSoiColorFormat mode, int orientation)
		{
			var header = GetSimpleImageHeader(soiType, width, height, mode);
			// The rotated header is the 8-byte simple header plus one orientation byte, 9 bytes in
			// all; the decoder's type-2 branch skips 2 bytes there instead.
			header.WriteByte((byte)orientation);
			return header;
		}

		/// <summary>
		/// Returns a Memory Stream containing, in order, the wrote of:
		/// <para> - SoiType
		/// <para> - Width
		/// <para> - Height
		/// <para> Color mode
		/// </summary>
		/// <returns> Memory Stream containing the header information in order</returns>
		public MemoryStream GetSimpleImageHeader()
		{
			return GetSimpleImageHeader(SoiType, Width, Height, Mode);
		}

		/// <summary>
		/// Returns a Memory Stream containing, in order, the wrote of:
		/// <para> - SoiType
		///	<para> - Width
		/// <para> - Height
		/// <para> - Color mode
		/// </summary>
		/// <returns> Memory Stream containing the header information in order</returns>
		public MemoryStream GetRotatedImageHeader()
		{
			return GetRotatedImageHeader(SoiType, Width, Height, Mode, Orientation);
		}

		/// <summary>
		/// Appends the header to Content in order:
		/// <para> - SOIType
		/// <para> - Width of image
		/// <para> - Height of image
		/// <para> - Color mode 
		/// </summary>
		public void WriteSimpleImageHeader()
		{
			// Clears first so calling this again replaces the header instead of adding a second
			// one; any pixel data already in Content is lost as well.
			Content.Clear();

			Content.AddRange(BitConverter.GetBytes((ushort)SoiType));
			Content.AddRange(BitConverter.GetBytes((ushort)Width));
			Content.AddRange(BitConverter.GetBytes((ushort)Height));
			Content.AddRange(BitConverter.GetBytes((ushort)Mode));
		}

		/// <summary>
		/// Appends the rotated image header to Content in order:
		/// <para> - SOIType
		/// <para> - Width of image
		/// <para> - Height of image
		/// <para> - Color mode 
		/// <para> - Orientation
		/// </summary>
		public void WriteRotatedImageHeader()
		{
			// Content must be set before this call, as Clear runs on it directly.
			Content.Clear();

			Content.AddRange(BitConverter.GetBytes((ushort)SoiType));
			Content.AddRange(BitConverter.GetBytes((ushort)Width));
			Content.AddRange(BitConverter.GetBytes((ushort)Height));
			Content.AddRange(BitConverter.GetBytes((ushort)Mode));
			// Only the low byte of Orientation is kept.
			Content.Add((byte)Orientation);
		}

		/// <summary>
		/// Returns the value of the Content array in an array 
		/// </summary>
		/// <returns>Simple array of Content bytes</returns>
		public byte[] ToByteArray()
		{
			return Content.ToArray();
		}
	}
}

/**************************************************
 * EXPLANATION OF HOW RLE COMPRESSIONS WORKS
 * 
 * RLE works by having a control word (0xcafe) that means (in order): 
 * control word 0xcafe
 * next 2 bytes: number of repetitions of a pixel
 * next 2 bytes: color as 16bpp BGR565 (Little Endian)
 * 
 * THE IMPLEMENTATION
 * 
 * As per the implementation, RLE works like this:
 * 
 * - If there is no currentColor, initialize it
 * - If the color has just changed and the color was repeated less than 4 times, then write it literally once
 * for each time the color was repeated.
 * - If the color has just changed and the color was repeated 4 times or more (or the colorCount reached MaxValue)
 * then encode the color accordingly
 * - If neither of the above apply, then just add 1 to the colorCount, meaning that the currentColor is
 * repeating itself.
 */
