/*
 * Builds the fixed-size image header that goes before the pixel data, either as a new MemoryStream
 * or by replacing the bytes held in Content. Each header writes the header type, width, height and
 * color format as 16-bit values in the machine's byte order, which gives 8 bytes. The rotated form
 * appends one orientation byte, for 9 bytes. The stream-returning helpers leave the stream
 * positioned at its end, so callers can keep appending pixel data to it.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Sig.Driver.RLE
{

    /// <summary>
    /// Result structure/container for RLE Encoding
    /// </summary>
    struct RleCompressedBmpV1
    {
        public TSoiHeaderType SoiType;
        public TSoiColorFormat Mode;
        public int Width;
        public int Height;
        public int Orientation;
        public TCompressionType Compression;
        public uint ColorUsed;
        public uint ColorImportant;
        /// <summary>
        /// Holds the header bytes produced by the Write methods; it must be assigned before they
        /// run, because they call Clear on it.
        /// </summary>
        public List<byte> Content;

        public static MemoryStream GetSimpleImageHeader(TSoiHeaderType soiType, int width, int height, TSoiColorFormat mode)
        {

            var stream = new MemoryStream();
            // Each value takes exactly two bytes; the casts to UInt16 keep only the low 16 bits,
            // so a width of 70000 is written as 4464.
            void writeShort(UInt16 number) => stream.Write(BitConverter.GetBytes(number), 0, 2);
            writeShort((UInt16)soiType);
            writeShort((UInt16)width);
            writeShort((UInt16)height);
            writeShort((UInt16)mode);
            return stream;
        }

        public static MemoryStream GetRotatedImageHeader(TSoiHeaderType soiType, int width, int height, TSoiColorFormat mode, int orientation)
        {
            var stream = GetSimpleImageHeader(soiType, width, height, mode);
            // The ninth byte holds only the low byte of the orientation, for example 1 or 3 from
            // ConvertToSOIOrientation.
            stream.WriteByte((byte)orientation);
            return stream;
        }

        public MemoryStream GetSimpleImageHeader()
            => GetSimpleImageHeader(this.SoiType, this.Width, this.Height, this.Mode);

        public MemoryStream GetRotatedImageHeader()
            => GetRotatedImageHeader(this.SoiType, this.Width, this.Height, this.Mode, this.Orientation);

        public void WriteSimpleImageHeader()
        {
            // Clear makes these methods replace any earlier bytes rather than append to them, so
            // calling one twice still yields an 8-byte header.
            Content.Clear();
            Content.AddRange(BitConverter.GetBytes((UInt16)SoiType));
            Content.AddRange(BitConverter.GetBytes((UInt16)Width));
            Content.AddRange(BitConverter.GetBytes((UInt16)Height));
            Content.AddRange(BitConverter.GetBytes((UInt16)Mode));
        }

        public void WriteRotatedImageHeader()
        {
            Content.Clear();
            Content.AddRange(BitConverter.GetBytes((UInt16)SoiType));
            Content.AddRange(BitConverter.GetBytes((UInt16)Width));
            Content.AddRange(BitConverter.GetBytes((UInt16)Height));
            Content.AddRange(BitConverter.GetBytes((UInt16)Mode));
            // Gives the 9-byte layout that CalculateHeaderSize assumes for rotated displays.
            Content.Add((byte)Orientation);
        }

        public byte[] ToByteArray()
            => Content.ToArray();
    }
}
