using System.Runtime.InteropServices;

[ComVisible(true)]
public abstract class BufferedValueHandler<TValue> : IValueHandler
{
    protected abstract int Write(BinaryBufferStream stream, TValue data);

    protected abstract TValue Read(byte[] buffer, int offset, int length);

    protected BufferedValueHandler()
    {
    }

    /// <summary>
    /// A value of the wrong type throws InvalidCastException. For a value-type TValue, a null value
    /// throws as well.
    /// </summary>
    int IValueHandler.Write(BinaryBufferStream stream, object data)
    {
        return Write(stream, (TValue)data);
    }

    object IValueHandler.Read(byte[] buffer, int offset, int length)
    {
        // For a value-type TValue, the result is boxed.
        return Read(buffer, offset, length);
    }
}
