using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// Hands a message's body from the side that receives it to the side that reads it, first in,
/// first out.
/// </summary>
[ComVisible(true)]
public abstract class ReceiverBase : IDisposable
{
    private readonly Queue<byte[]> pending = new Queue<byte[]>();

    /// <summary>
    /// How far the reader has got into the oldest queued piece.
    /// </summary>
    private int headOffset;

    private int timeout;

    private bool disposed;

    public void SetTimeout(int milliseconds)
    {
        timeout = milliseconds;
    }

    public bool IsDisposed()
    {
        return disposed;
    }

    /// <summary>
    /// Whether the message still has content that nobody received.
    /// </summary>
    public abstract bool IsPending();

    /// <summary>
    /// Queues a copy of the bytes for the reader. Returns false once disposed.
    /// </summary>
    protected bool TryProcess(byte[] buffer, int offset, int length)
    {
        lock (pending)
        {
            if (disposed)
            {
                return false;
            }
            if (length > 0)
            {
                byte[] piece = new byte[length];
                Array.Copy(buffer, offset, piece, 0, length);
                pending.Enqueue(piece);
                Monitor.PulseAll(pending);
            }
            return true;
        }
    }

    /// <summary>
    /// Copies up to length queued bytes into buffer and returns how many. When none are queued it
    /// waits up to the timeout for some, and throws TimeoutException when none come. Once disposed
    /// it returns 0.
    /// </summary>
    public virtual int Process(byte[] buffer, int offset, int length)
    {
        lock (pending)
        {
            while (pending.Count == 0 && !disposed)
            {
                if (!Monitor.Wait(pending, timeout))
                {
                    throw new TimeoutException();
                }
            }
            if (disposed)
            {
                return 0;
            }
            int copied = 0;
            while (copied < length && pending.Count > 0)
            {
                byte[] head = pending.Peek();
                int count = Math.Min(length - copied, head.Length - headOffset);
                Array.Copy(head, headOffset, buffer, offset + copied, count);
                copied += count;
                headOffset += count;
                if (headOffset == head.Length)
                {
                    pending.Dequeue();
                    headOffset = 0;
                }
            }
            return copied;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }

    /// <summary>
    /// Wakes a reader that is waiting, which then returns 0.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        lock (pending)
        {
            disposed = true;
            Monitor.PulseAll(pending);
        }
    }
}
