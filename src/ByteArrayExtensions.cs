using System;
using System.Runtime.InteropServices;

[ComVisible(true)]
public static class ByteArrayExtensions
{
    /// <summary>
    /// The absolute index at which pattern first starts within buffer[offset, offset + length),
    /// or -1.
    /// </summary>
    public static int IndexOfPattern(this byte[] buffer, int offset, int length, byte[] pattern)
    {
        int index = buffer.AsSpan(offset, length).IndexOf(pattern);
        return index < 0 ? -1 : offset + index;
    }
}
