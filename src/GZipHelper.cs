/*
 * Compresses and decompresses byte ranges in gzip format, either writing the result into a
 * caller's BinaryBufferStream or, in the array forms, into a temporary stream whose contents are
 * copied out with ToArray. Decompression reads through a buffer rented from the shared BufferPool,
 * 65536 bytes requested, and returned even when reading throws.
 */
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

[ComVisible(true)]
public static class GZipHelper {

	public static void WriteCompressed(BinaryBufferStream target, byte[] data, int offset, int length) {
		// Passing true keeps the target open after the gzip stream is disposed; closing the gzip
		// stream flushes the last compressed block and trailer, which Compress needs in place
		// before ToArray.
		using (var gzip = new GZipStream(target, CompressionMode.Compress, true)) {
			gzip.Write(data, offset, length);
			gzip.Close();
		}
	}

	public static void WriteCompressed(BinaryBufferStream target, byte[] data) {
		WriteCompressed(target, data, 0, data.Length);
	}

	public static byte[] Compress(byte[] data, int offset, int length) {
		using (var target = new BinaryBufferStream(length, false)) {
			WriteCompressed(target, data, offset, length);
			return target.ToArray();
		}
	}

	public static byte[] Compress(byte[] data) {
		return Compress(data, 0, data.Length);
	}

	public static void WriteDecompressed(BinaryBufferStream target, byte[] data, int offset, int length) {
		using (var gzip = new GZipStream(new MemoryStream(data, offset, length), CompressionMode.Decompress)) {
			var buffer = BufferPool.GetShared().Rent(65536, false);
			try {
				int count;
				while ((count = gzip.Read(buffer, 0, buffer.Length)) != 0) {
					target.Write(buffer, 0, count);
				}
				gzip.Close();
			} finally {
				BufferPool.GetShared().Return(buffer);
			}
		}
	}

	public static void WriteDecompressed(BinaryBufferStream target, byte[] data) {
		WriteDecompressed(target, data, 0, data.Length);
	}

	public static byte[] Decompress(byte[] data, int offset, int length) {
		using (var target = new BinaryBufferStream(length, false)) {
			WriteDecompressed(target, data, offset, length);
			return target.ToArray();
		}
	}

	public static byte[] Decompress(byte[] data) {
		return Decompress(data, 0, data.Length);
	}
}
