/*
 * Holds reusable byte arrays of one nominal size in a concurrent stack, counting every pop
 * attempt, including failed ones.
 */
using System.Collections.Concurrent;

sealed class BufferStack : ConcurrentStack<byte[]> {
	internal int BufferSize;
	internal long PopCount;

	internal BufferStack(int size) {
		BufferSize = size;
	}

	public long TotalBytes() {
		return (long)BufferSize * Count;
	}

	public bool TryPopBuffer(out byte[] buffer) {
		++PopCount;
		return TryPop(out buffer);
	}

	public void ReturnBuffer(byte[] buffer) {
		Push(buffer);
	}
}
