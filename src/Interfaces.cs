/// <summary>
/// A value that writes and reads its own fields (BinaryBufferStream.WritePackage and ReadPackage).
/// </summary>
public interface IPackage
{
    void WriteTo(BinaryBufferStream stream);

    void ReadFrom(BinaryBufferStream stream);
}

/// <summary>
/// Writes and reads one value without knowing its type (BufferedValueHandler).
/// </summary>
public interface IValueHandler
{
    int Write(BinaryBufferStream stream, object data);

    object Read(byte[] buffer, int offset, int length);
}

public interface IExpiring
{
}

public interface IExpiringPair<TFirst, TSecond>
{
}

public interface IBinaryBuffer
{
}

public interface IMessage
{
}

public interface IHandler
{
}

public interface IConnectable
{
}

public interface IClosable
{
}

public interface IHandlerBase
{
}

public interface IIdentifiable
{
}

public interface IServiceComponent
{
}

public interface IClientBase
{
}
