/*
 * Reads a message's header block and queues its body, on top of ReceiverBase's queue.
 * ReadUntilTerminator finds the terminator bytes in a BinaryBufferStream and hands what lies
 * before them to ParseResponse, which splits it into lines, keeps the first line, fills the
 * headers and Size, then calls OnHeadersParsed. Body bytes enter the queue through TryConsume and
 * leave through Process.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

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

    /// <summary>
    /// Looked up by number from MessageLookup; this class only stores and returns both delimiters.
    /// </summary>
    private string startDelimiter = MessageLookup.DecodeString(1471085224);

    private string endDelimiter = MessageLookup.DecodeString(1471085215);

    public MessageBase()
    {
        // Process waits up to 30 seconds, given in milliseconds, for queued bytes before throwing
        // TimeoutException.
        SetTimeout(30000);
    }

    public static readonly string Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

    /// <summary>
    /// Encoded once as UTF-8 so it can be matched against raw bytes.
    /// </summary>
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
    /// Narrows Size with a plain cast, so the result is only exact while Size fits in an int.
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
        string text = EnumHelper.GetDescription(header, new object[0]);
        if (text == null)
        {
            return null;
        }
        return GetHeaders().Get(text);
    }

    public bool ReadUntilTerminator(BinaryBufferStream stream, int length)
    {
        // The search covers length bytes from the current position and only an index above zero
        // counts. The position then stops on the terminator's first byte, not past it: position 0
        // with the terminator at 40 parses bytes 0 to 39 and leaves position 40.
        int terminatorIndex = ByteArrayExtensions.IndexOfPattern(stream.GetBuffer(), stream.PositionAsInt(), length, HeaderTerminator);
        if (terminatorIndex > 0)
        {
            int headerLength = terminatorIndex - stream.PositionAsInt();
            ParseResponse(stream.GetBuffer(), stream.PositionAsInt(), headerLength);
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
        // The split pattern is a regular expression from MessageLookup; lines[0] always exists
        // because Regex.Split returns at least one element, even for empty text.
        string[] lines = Regex.Split(Encoding.UTF8.GetString(buffer, offset, length), MessageLookup.DecodeString(1471085192));
        SetFirstLine(lines[0]);
        ParseHeaders(lines);

        // With no content-length header, or one that fails to parse, TryParse leaves Size at 0; a
        // value of 42 sets Size to 42 before OnHeadersParsed runs.
        long.TryParse(GetHeader(HttpHeader.ContentLength), out Size);
        OnHeadersParsed();
    }

    public MessageBase AddHeader(string key, string value)
    {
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
        // Runs before base.Dispose marks the receiver disposed, so the call happens while
        // IsDisposed is still false; its result is discarded.
        if (!IsDisposed() && IsPending())
        {
            TryReceive(out _);
        }
        base.Dispose(disposing);
    }

    private string FindHeader(string key)
    {
        if (string.IsNullOrEmpty(key))
        {
            return null;
        }
        return GetHeaders().Get(key);
    }

    private void ParseHeaders(IEnumerable<string> lines)
    {
        if (lines == null || lines.Count() <= 0)
        {
            return;
        }
        foreach (string line in lines)
        {
            string[] parts = ValueParser.Split(line, ':');
            // Lines without a colon give one part and are skipped; the first line is passed too
            // and becomes a header only if it holds a colon. "Content-Length: 42" becomes key
            // content-length and value 42, both trimmed.
            if (parts.Length == 2)
            {
                string key = parts[0].ToLower();
                GetHeaders().Add(key, parts[1]);
            }
        }
        // Name ends up as the content-type value, or null when there is none.
        SetName(GetHeader(HttpHeader.ContentType));
    }
}
