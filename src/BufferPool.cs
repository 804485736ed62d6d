using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

/// <summary>
/// Lends byte arrays and keeps returned ones for later, in one BufferStack per length.
/// </summary>
[ComVisible(true)]
public sealed class BufferPool
{
    private static readonly BufferPool shared = new BufferPool();

    private readonly ConcurrentDictionary<int, BufferStack> stacks = new ConcurrentDictionary<int, BufferStack>();

    public static BufferPool GetShared()
    {
        return shared;
    }

    /// <summary>
    /// Hands out an array returned earlier with this length where there is one, else a new one.
    /// Only a returned array can hold old bytes, so only that one is cleared.
    /// </summary>
    public byte[] Rent(int size, bool clear)
    {
        if (stacks.TryGetValue(size, out BufferStack stack) && stack.TryPopBuffer(out byte[] buffer))
        {
            if (clear)
            {
                Array.Clear(buffer, 0, buffer.Length);
            }
            return buffer;
        }
        return new byte[size];
    }

    public void Return(byte[] array)
    {
        stacks.GetOrAdd(array.Length, length => new BufferStack(length)).ReturnBuffer(array);
    }
}
