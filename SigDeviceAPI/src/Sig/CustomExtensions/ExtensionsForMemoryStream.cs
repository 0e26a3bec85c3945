/*
 * Binary helpers on MemoryStream: appending bytes, reading marshalled structs, booleans, 32-bit
 * integers and length-prefixed buffers and strings, and copying the whole stream to or from a
 * file. The scalar and string readers catch exceptions and return false, 0, null or an empty
 * string instead. The integer reader uses BitConverter and therefore the machine's byte order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Sig.CustomExtensions;

internal static class ExtensionsForMemoryStream
{
	public static void Append(this MemoryStream stream, byte value)
	{
		stream.Append(new[] {value});
	}

	public static void Append(this MemoryStream stream, byte[] values)
	{
		stream.Write(values, 0, values.Length);
	}

	public static T ReadStruct<T>(this MemoryStream stream) where T : struct
	{
		var structSize = Marshal.SizeOf(typeof(T));
		var buffer = new byte[structSize];
		stream.Read(buffer, 0, structSize);
		var gch = GCHandle.Alloc(buffer, GCHandleType.Pinned);
		// The buffer is pinned so PtrToStructure reads from a fixed address. If fewer than
		// structSize bytes remain, the unread tail stays zero.
		var result = (T)Marshal.PtrToStructure(gch.AddrOfPinnedObject(), typeof(T));
		gch.Free();
		return result;
	}

	public static void SaveToFile(this MemoryStream stream, string fileName)
	{
		using FileStream file = new(fileName, FileMode.Create, FileAccess.Write);
		var bytes = new byte[stream.Length];
		// Reads from the current Position, so the caller must seek to 0 first; unread bytes stay
		// zero and are still written.
		stream.Read(bytes, 0, (int)stream.Length);
		file.Write(bytes, 0, bytes.Length);
		file.Close();
	}

	public static void LoadFromFile(this MemoryStream stream, string fileName)
	{
		using FileStream file = new(fileName, FileMode.Open, FileAccess.Read);
		var bytes = new byte[file.Length];
		file.Read(bytes, 0, (int)file.Length);
		stream.Write(bytes, 0, (int)file.Length);
		// Rewinds after writing, so the next read starts at the beginning of the stream.
		stream.Seek(0, SeekOrigin.Begin);
		file.Close();
	}

	public static bool ReadBoolean(this MemoryStream stream)
	{
		try
		{
			var boolBuffer = new byte[1];
			stream.Read(boolBuffer, 0, boolBuffer.Length);
			// Any nonzero byte is true. At end of stream nothing is read, the byte stays 0, and
			// the result is false.
			return BitConverter.ToBoolean(boolBuffer, 0);
		}
		catch
		{
			return false;
		}
	}

	public static int ReadInteger(this MemoryStream stream)
	{
		try
		{
			var intBuffer = new byte[4];
			stream.Read(intBuffer, 0, intBuffer.Length);
			// For example, bytes 01 00 00 00 give 1 on a little-endian machine; FF FF FF FF gives
			// -1 after the cast.
			return (int)BitConverter.ToUInt32(intBuffer, 0);
		}
		catch
		{
			return 0;
		}
	}

	public static byte[] ReadLenPrefixedBuffer(this MemoryStream stream)
	{
		try
		{
			var buffLen = stream.ReadInteger();
			// A negative length makes the allocation throw, which yields null.
			var buffer = new byte[buffLen];
			stream.Read(buffer, 0, buffLen);
			return buffer;
		}
		catch
		{
			return null;
		}
	}

	public static string ReadLenPrefixedUnicodeString(this MemoryStream stream)
	{
		try
		{
			var buffer = stream.ReadLenPrefixedBuffer();
			// UTF-16LE decoding; a null buffer from a failed read throws inside GetString, which
			// yields an empty string.
			return Encoding.Unicode.GetString(buffer);
		}
		catch
		{
			return string.Empty;
		}
	}

	public static string ReadLenPrefixedASCIIString(this MemoryStream stream)
	{
		try
		{
			var buffer = stream.ReadLenPrefixedBuffer();
			return Encoding.ASCII.GetString(buffer);
		}
		catch
		{
			return string.Empty;
		}
	}
}
