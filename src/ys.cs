using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

[ComVisible(true)]
public sealed class EndianCodec
{
    public static EndianCodec LittleEndian;

    public static EndianCodec BigEndian;
    private static EndianCodec current;

    private static EndianType defaultOrder;

    private readonly EndianType order;

    /// <summary>
    /// Both instances must exist before SetDefaultOrder runs, because it picks current from these
    /// fields. Otherwise current would stay null.
    /// </summary>
    static EndianCodec()
    {
        LittleEndian = new EndianCodec(EndianType.Little);
        BigEndian = new EndianCodec(EndianType.Big);
        SetDefaultOrder(EndianType.Little);
    }

    public EndianCodec(EndianType endianType)
    {
        order = endianType;
    }

    public static EndianCodec GetDefault()
    {
        return current;
    }

    public static EndianType GetDefaultOrder()
    {
        return defaultOrder;
    }

    /// <summary>
    /// For a value that is neither Little nor Big, defaultOrder is updated but current keeps its
    /// previous instance.
    /// </summary>
    public static void SetDefaultOrder(EndianType value)
    {
        defaultOrder = value;
        switch (value)
        {
            case EndianType.Little:
                current = LittleEndian;
                break;

            case EndianType.Big:
                current = BigEndian;
                break;
        }
    }

    public EndianType GetOrder()
    {
        return order;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsNativeOrder()
    {
        // True when this codec's order matches the machine's, in which case BitConverter output is
        // used unchanged.
        return BitConverter.IsLittleEndian == (order == EndianType.Little);
    }

    public byte[] GetBytes(ushort value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            // Reversing turns the native byte order into this codec's order. For example, 0x1234
            // on a little-endian machine with a big-endian codec gives {0x12, 0x34}.
            Array.Reverse(bs);
        }
        return bs;
    }

    public ushort ToUInt16(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToUInt16(data, offset);
        }
        // The bytes are copied into a scratch array and reversed there, so the caller's buffer is
        // never modified.
        byte[] temp = new byte[2];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToUInt16(temp, 0);
    }

    public byte[] GetBytes(ulong value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            Array.Reverse(bs);
        }
        return bs;
    }

    public ulong ToUInt64(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToUInt64(data, offset);
        }
        byte[] temp = new byte[8];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToUInt64(temp, 0);
    }

    /// <summary>
    /// A bool is a single byte, so there is no order to apply.
    /// </summary>
    public byte[] GetBytes(bool value)
    {
        return BitConverter.GetBytes(value);
    }

    public bool ToBoolean(byte[] data, int offset)
    {
        return BitConverter.ToBoolean(data, offset);
    }

    public byte[] GetBytes(char value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            Array.Reverse(bs);
        }
        return bs;
    }

    public char ToChar(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToChar(data, offset);
        }
        byte[] temp = new byte[2];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToChar(temp, 0);
    }

    public byte[] GetBytes(short value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            Array.Reverse(bs);
        }
        return bs;
    }

    public short ToInt16(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToInt16(data, offset);
        }
        byte[] temp = new byte[2];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToInt16(temp, 0);
    }

    public byte[] GetBytes(int value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            Array.Reverse(bs);
        }
        return bs;
    }

    public int ToInt32(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToInt32(data, offset);
        }
        byte[] temp = new byte[4];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToInt32(temp, 0);
    }

    public byte[] GetBytes(long value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            Array.Reverse(bs);
        }
        return bs;
    }

    public long ToInt64(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToInt64(data, offset);
        }
        byte[] temp = new byte[8];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToInt64(temp, 0);
    }

    public byte[] GetBytes(uint value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            Array.Reverse(bs);
        }
        return bs;
    }

    public uint ToUInt32(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToUInt32(data, offset);
        }
        byte[] temp = new byte[4];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToUInt32(temp, 0);
    }

    public byte[] GetBytes(float value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            Array.Reverse(bs);
        }
        return bs;
    }

    public float ToSingle(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToSingle(data, offset);
        }
        byte[] temp = new byte[4];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToSingle(temp, 0);
    }

    public byte[] GetBytes(double value)
    {
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
            Array.Reverse(bs);
        }
        return bs;
    }

    public double ToDouble(byte[] data, int offset)
    {
        if (IsNativeOrder())
        {
            return BitConverter.ToDouble(data, offset);
        }
        byte[] temp = new byte[8];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToDouble(temp, 0);
    }
}

[ComVisible(true)]
public sealed class ExpiringPair<T0, T1> : IExpiringPair<T0, T1>, IExpiring
{
    private TimeSpan lifetime;

    private T0 firstValue;

    private DateTime createdAt;

    private T1 secondValue;

    /// <summary>
    /// The second value starts as default(T1): null for reference types, zero for numbers.
    /// </summary>
    public ExpiringPair(T0 name) : this(name, default(T1))
    {
    }

    /// <summary>
    /// createdAt uses local time, and the lifetime starts at 60 s unless changed later.
    /// </summary>
    public ExpiringPair(T0 name, T1 data)
    {
        SetCreatedAt(DateTime.Now);
        SetLifetime(TimeSpan.FromSeconds(60.0));
        SetFirstValue(name);
        SetSecondValue(data);
    }

    public TimeSpan GetLifetime()
    {
        return lifetime;
    }

    public void SetLifetime(TimeSpan value)
    {
        lifetime = value;
    }

    public T0 FirstValue()
    {
        return firstValue;
    }

    public void SetFirstValue(T0 value)
    {
        firstValue = value;
    }

    public DateTime GetCreatedAt()
    {
        return createdAt;
    }

    public void SetCreatedAt(DateTime value)
    {
        createdAt = value;
    }

    public T1 SecondValue()
    {
        return secondValue;
    }

    public void SetSecondValue(T1 value)
    {
        secondValue = value;
    }
}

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

[ComVisible(true)]
public static class UnixTimeExtensions
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    private static readonly DateTimeOffset UnixEpochOffset = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Returns milliseconds, not seconds, since the epoch, keeping only the low 32 bits. For
    /// example, 1,000 s after the epoch gives 1,000,000, and the value wraps every 2^32 ms (about
    /// 49.7 days). The Kind of the value is not converted before subtracting.
    /// </summary>
    public static uint ToUnixTime(this in DateTime value)
    {
        // Convert.ToInt64 rounds the fractional milliseconds before masking.
        return (uint)(Convert.ToInt64(value.Subtract(UnixEpoch).TotalMilliseconds) & uint.MaxValue);
    }

    public static uint ToUnixTime(this in DateTimeOffset value)
    {
        return (uint)(Convert.ToInt64(value.Subtract(UnixEpochOffset).TotalMilliseconds) & uint.MaxValue);
    }
}

[ComVisible(true)]
public class TcpClientHandler : TcpPluginBase<TouchSocket.Sockets.ITcpClientBase>
{
}

[ComVisible(true)]
public sealed class EmptyHandler : PluginBase
{
}

[ComVisible(true)]
[PluginOption]
public sealed class TimeoutPlugin : ClientPluginBase
{
    /// <summary>
    /// This is the default until SetTimeout is called.
    /// </summary>
    private TimeSpan timeout = TimeSpan.FromSeconds(5.0);

    public void SetTimeout(TimeSpan value)
    {
        timeout = value;
    }
}

[ComVisible(true)]
public static class NameMapper
{
    private static readonly int[][] KnownNames =
    {
        new[] { 1471083326, 1471082905 },
        new[] { 1471083312, 1471082963 },
        new[] { 1471083301, 1471082622 },
        new[] { 1471086289, 1471083284 },
        new[] { 1471086277, 1471082995 },
        new[] { 1471085881, 1471082510 },
        new[] { 1471085869, 1471083344 },
        new[] { 1471085857, 1471083199 },
        new[] { 1471085845, 1471082922 },
        new[] { 1471085833, 1471083451 },
        new[] { 1471085949, 1471083024 },
        new[] { 1471085937, 1471083148 },
        new[] { 1471085925, 1471083251 },
        new[] { 1471085913, 1471082845 },
        new[] { 1471085901, 1471082882 },
        new[] { 1471085889, 1471082585 },
        new[] { 1471086005, 1471082566 },
        new[] { 1471085993, 1471082679 },
        new[] { 1471085981, 1471083268 },
        new[] { 1471085968, 1471082976 },
        new[] { 1471085959, 1471083361 },
        new[] { 1471086074, 1471083451 },
        new[] { 1471086065, 1471083510 },
        new[] { 1471086052, 1471083040 },
        new[] { 1471086043, 1471083426 },
        new[] { 1471086030, 1471083460 },
        new[] { 1471086021, 1471083404 },
        new[] { 1471085624, 1471083495 },
        new[] { 1471085615, 1471082765 },
        new[] { 1471085602, 1471082877 },
        new[] { 1471085593, 1471082861 },
        new[] { 1471085580, 1471083476 },
        new[] { 1471085571, 1471083060 },
        new[] { 1471085686, 1471083170 },
        new[] { 1471085677, 1471083226 },
        new[] { 1471085664, 1471083210 },
        new[] { 1471085655, 1471082810 },
        new[] { 1471085642, 1471082794 },
        new[] { 1471085633, 1471082781 },
        new[] { 1471085748, 1471082826 },
        new[] { 1471085739, 1471082938 },
        new[] { 1471085726, 1471082540 },
        new[] { 1471085717, 1471082527 },
        new[] { 1471085704, 1471082660 },
        new[] { 1471085823, 1471082605 },
        new[] { 1471085810, 1471083383 },
        new[] { 1471085800, 1471083098 },
        new[] { 1471085790, 1471083127 },
        new[] { 1471085774, 1471082944 }
    };

    /// <summary>
    /// Throws on a null key. The key is lowercased before comparison, and each pair is (match,
    /// result). The first match wins, and unmatched keys get a fixed fallback.
    /// </summary>
    public static string ResolveName(string key)
    {
        string text = key.ToLower();
        foreach (int[] pair in KnownNames)
        {
            if (text == MessageLookup.DecodeString(pair[0]))
            {
                return MessageLookup.DecodeString(pair[1]);
            }
        }
        return MessageLookup.DecodeString(1471082644);
    }
}

[ComVisible(true)]
public abstract class MessageBase : ReceiverBase, IMessage
{
    protected long Size;

    /// <summary>
    /// Runs once the headers and Size are set, so overrides can read both there.
    /// </summary>
    protected abstract void OnHeadersParsed();

    private HeaderCollection headers;

    private bool? enabled;

    private string name;

    private object payload;

    private string firstLine;

    public abstract void Send(byte[] data);

    public abstract bool TryReceive(out byte[] data);

    public abstract void WriteRange(byte[] buffer, int offset, int length);

    private string startDelimiter = MessageLookup.DecodeString(1471085224);

    private string endDelimiter = MessageLookup.DecodeString(1471085215);

    public MessageBase()
    {
        SetTimeout(30000);
    }

    /// <summary>
    /// This is read once, when the type is initialised, from the assembly that holds this code.
    /// </summary>
    public static readonly string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

    private static readonly byte[] HeaderTerminator = Encoding.UTF8.GetBytes(MessageLookup.DecodeString(1471085205));

    public bool? GetEnabled()
    {
        return enabled;
    }

    protected void SetEnabled(bool? request)
    {
        enabled = request;
    }

    /// <summary>
    /// The cast is unchecked, so sizes above int.MaxValue wrap to negative values.
    /// </summary>
    public int GetSizeAsInt()
    {
        return (int)Size;
    }

    public void SetSize(int value)
    {
        Size = value;
    }

    public long GetSize()
    {
        return Size;
    }

    public void SetSize(long value)
    {
        Size = value;
    }

    public string GetName()
    {
        return name;
    }

    public void SetName(string value)
    {
        name = value;
    }

    public object GetPayload()
    {
        return payload;
    }

    public void SetPayload(object value)
    {
        payload = value;
    }

    /// <summary>
    /// The collection is created on first access, so this never returns null.
    /// </summary>
    public HeaderCollection GetHeaders()
    {
        if (headers == null)
        {
            headers = new HeaderCollection();
        }
        return headers;
    }

    public string GetStartDelimiter()
    {
        return startDelimiter;
    }

    public void SetStartDelimiter(string value)
    {
        startDelimiter = value;
    }

    public string GetEndDelimiter()
    {
        return endDelimiter;
    }

    public void SetEndDelimiter(string value)
    {
        endDelimiter = value;
    }

    public string GetFirstLine()
    {
        return firstLine;
    }

    private void SetFirstLine(string value)
    {
        firstLine = value;
    }

    public string GetHeaderValue(string key)
    {
        return FindHeader(key);
    }

    public string GetHeader(HttpHeader header)
    {
        // If the enum member has no description, null is returned and the collection is not
        // touched.
        string text = EnumHelper.GetDescription(header, new object[0]);
        if (text == null)
        {
            return null;
        }
        return GetHeaders().Get(text);
    }

    public bool ReadUntilTerminator(BinaryBufferStream stream, int length)
    {
        // The returned index is used as an absolute buffer position, so the header length is
        // measured from the current position. When no terminator is found, nothing is parsed and
        // the position stays where it was.
        int terminatorIndex = ByteArrayExtensions.IndexOfPattern(stream.GetBuffer(), stream.PositionAsInt(), length, HeaderTerminator);
        if (terminatorIndex > 0)
        {
            int headerLength = terminatorIndex - stream.PositionAsInt();
            ParseResponse(stream.GetBuffer(), stream.PositionAsInt(), headerLength);
            // The position advances by exactly the parsed header length, so the next read starts
            // where the header text ended.
            stream.SetPosition(stream.PositionAsInt() + headerLength);
            return true;
        }
        return false;
    }

    public override int Process(byte[] buffer, int offset, int length)
    {
        return base.Process(buffer, offset, length);
    }

    public void ParseResponse(byte[] buffer, int offset, int length)
    {
        // Element 0 is kept as the first line, but the whole array, first line included, still
        // goes to ParseHeaders.
        string[] lines = Regex.Split(Encoding.UTF8.GetString(buffer, offset, length), MessageLookup.DecodeString(1471085192));
        SetFirstLine(lines[0]);
        ParseHeaders(lines);

        // If the header is missing or not a number, TryParse sets Size to 0.
        long.TryParse(GetHeader(HttpHeader.ContentLength), out Size);
        // This hook runs only after the headers and Size are set, so overrides can read both.
        OnHeadersParsed();
    }

    public MessageBase AddHeader(string key, string value)
    {
        // A null or empty key is silently ignored. The instance is still returned so calls can be
        // chained.
        if (string.IsNullOrEmpty(key))
        {
            return this;
        }
        GetHeaders().Add(key, value);
        return this;
    }

    internal bool TryConsume(byte[] buffer, int offset, int length)
    {
        return TryProcess(buffer, offset, length);
    }

    protected override void Dispose(bool disposing)
    {
        // A pending receive is drained once before base disposal, while IsDisposed still reports
        // false.
        if (!IsDisposed() && IsPending())
        {
            TryReceive(out _);
        }
        base.Dispose(disposing);
    }

    private string FindHeader(string key)
    {
        // A null or empty key returns null before any lookup.
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        return GetHeaders().Get(key);
    }

    private void ParseHeaders(IEnumerable<string> lines)
    {
        // Count() enumerates the sequence once just for this check.
        if (lines == null || lines.Count() <= 0)
        {
            return;
        }
        foreach (string line in lines)
        {
            // Only lines that split into exactly two parts become headers. Header keys are stored
            // lowercased, so lookups must use lowercase names.
            string[] parts = ValueParser.Split(line, ':');
            if (parts.Length == 2)
            {
                string key = parts[0].ToLower();
                GetHeaders().Add(key, parts[1]);
            }
        }
        // Name is overwritten on every parse, and becomes null when there is no content type.
        SetName(GetHeader(HttpHeader.ContentType));
    }
}

[ComVisible(true)]
public class HandlerBase<T0> : HandlerCore<T0>, IHandler, IConnectable, IClosable, IDisposable, IHandlerBase, IIdentifiable, IServiceComponent where T0 : IClientBase
{
}
