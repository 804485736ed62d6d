using System.Runtime.InteropServices;

[ComVisible(true)]
public abstract class BufferedValueHandler<T0> : IValueHandler
{
    protected abstract int Write(BinaryBufferStream stream, T0 data);

    protected abstract T0 Read(byte[] buffer, int offset, int length);

    protected BufferedValueHandler()
    {
    }

    /// <summary>
    /// A value of the wrong type throws InvalidCastException. For a value-type T0, a null value
    /// throws as well.
    /// </summary>
    int IValueHandler.Write(BinaryBufferStream stream, object data)
    {
        return Write(stream, (T0)data);
    }

    object IValueHandler.Read(byte[] buffer, int offset, int length)
    {
        // For a value-type T0, the result is boxed.
        return Read(buffer, offset, length);
    }
}
