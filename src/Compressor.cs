/*
 * Packs a byte array, or the used part of a bit stream, into GZip data behind a four-byte prefix
 * that holds the uncompressed length, and unpacks that format again. Both Compress overloads write
 * through a GZipStream into a memory buffer and then copy the result after the prefix. Decompress
 * reads the prefix first and uses it to bound and check the inflated output.
 */
using System;
using System.IO;
using Ionic.Zlib;

public class Compressor
{
	public static byte[] Compress(byte[] buffer)
	{
		using var memory = new MemoryStream();
		
		using var stream = new GZipStream(memory, CompressionMode.Compress, true);
		
		stream.Write(buffer, 0, buffer.Length);
		// Closing flushes the GZip trailer into memory before its length is read, and leaveOpen
		// set to true keeps memory usable afterwards.
		stream.Close();

		memory.Position = 0;

		byte[] gzBuffer = new byte[memory.Length];
		memory.Read(gzBuffer, 0, gzBuffer.Length);
		
		byte[] data = new byte[gzBuffer.Length + 4];
		Buffer.BlockCopy(gzBuffer, 0, data, 4, gzBuffer.Length);
		// The prefix is the input length from BitConverter, in the machine's byte order, so a
		// 10-byte input yields output that starts with the Int32 value 10.
		Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, data, 0, 4);
		
		return data;
	}

	public static byte[] Compress(uLink.BitStream stream)
	{
		using var memory = new MemoryStream();
		
		using var z = new GZipStream(memory, CompressionMode.Compress, true);
		
		// Only the first ByteLength bytes of the stream's backing array are compressed, and that
		// same count becomes the prefix.
		z.Write(stream._data, 0, stream.ByteLength);
		z.Close();

		memory.Position = 0;

		byte[] gzBuffer = new byte[memory.Length];
		memory.Read(gzBuffer, 0, gzBuffer.Length);
		
		byte[] data = new byte[gzBuffer.Length + 4];
		Buffer.BlockCopy(gzBuffer, 0, data, 4, gzBuffer.Length);
		Buffer.BlockCopy(BitConverter.GetBytes(stream.ByteLength), 0, data, 0, 4);
		
		return data;
	}

	public static byte[] Decompress(byte[] gzBuffer)
	{
		if (gzBuffer == null || gzBuffer.Length < 4)
		{
			throw new InvalidDataException("Compressed data is missing its length prefix.");
		}

		var memory = new MemoryStream();
		// The prefix is the expected inflated size, and the GZip data starts right after it.
		var dataBuffer = BitConverter.ToInt32(gzBuffer, 0);
		if (dataBuffer < 0)
		{
			throw new InvalidDataException("Compressed data has an invalid length prefix.");
		}
		memory.Write(gzBuffer, 4, gzBuffer.Length - 4);

		memory.Position = 0;
		using var stream = new GZipStream(memory, CompressionMode.Decompress);
		using var output = new MemoryStream();
		var chunk = new byte[4096];
		int remaining = dataBuffer;
		// Reads at most the prefix length. For a prefix of 10000 the reads ask for 4096, 4096 and
		// then 1808 bytes, and any inflated bytes past that point are ignored.
		while (remaining > 0)
		{
			int read = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
			if (read <= 0)
			{
				break;
			}
			output.Write(chunk, 0, read);
			remaining -= read;
		}

		if (remaining > 0)
		{
			throw new InvalidDataException("Decompressed data is shorter than its length prefix.");
		}
		
		return output.ToArray();
	}
}
