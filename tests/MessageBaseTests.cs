/*
 * Exercises MessageBase through a small subclass whose transport overrides do almost nothing, so
 * the tests observe only the base class's header parsing, header storage, body buffering, timeout
 * and disposal. Header tests build a stream and start parsing at an offset, then check the parsed
 * values and where the stream position ends up. Body tests push bytes in with Feed, which forwards
 * to TryProcess, and pull them out with Process, which waits for late bytes until its timeout.
 * Dispose is checked to drain a pending message through TryReceive.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Xunit;

public class MessageBaseTests
{
    // Through the stand-in lookup, the line separator and the header terminator are these digits.
    const string Separator = "1471085192";

    const string Terminator = "1471085205";

    /// <summary>
    /// The fields record what the base class passes to its hooks and overrides, so each test can
    /// check calls it cannot see directly.
    /// </summary>
    class TestMessage : MessageBase
    {
        /// <summary>
        /// Starts at -1 so a test can tell whether OnHeadersParsed ever ran.
        /// </summary>
        public long SizeSeen = -1;

        public string LengthSeen;

        public bool Pending;

        /// <summary>
        /// Counts TryReceive calls, which lets the dispose test show how many times a drain
        /// happened.
        /// </summary>
        public int Receives;

        public override void Send(byte[] data)
        {
        }

        public override bool TryReceive(out byte[] data)
        {
            Receives++;
            data = null;
            return true;
        }

        public override void WriteRange(byte[] buffer, int offset, int length)
        {
        }

        public override bool IsPending()
        {
            return Pending;
        }

        /// <summary>
        /// Captures Size when the hook fires, which shows Size is already set by then, and looks up
        /// the header by its lowercase name.
        /// </summary>
        protected override void OnHeadersParsed()
        {
            SizeSeen = Size;
            LengthSeen = GetHeaderValue("content-length");
        }

        /// <summary>
        /// Passes the whole array to TryProcess; the result turns false once the message is
        /// disposed.
        /// </summary>
        public bool Feed(params byte[] data)
        {
            return TryProcess(data, 0, data.Length);
        }
    }

    [Fact]
    public void HeaderBlockIsParsedUpToTheTerminator()
    {
        // Lines are joined by Separator, with no separator after the last one before Terminator.
        string header = "GET /a HTTP/1.1" + Separator + "Content-Length: 12" + Separator + "Content-Type: text/plain"
            + Separator + "Host: a:80";
        // The "xx" prefix and SetPosition(2) show parsing starts at the current position, and the
        // length passed is the 2 bytes fewer that remain.
        BinaryBufferStream stream = new BinaryBufferStream(Encoding.UTF8.GetBytes("xx" + header + Terminator + "body"));
        stream.SetPosition(2);
        TestMessage message = new TestMessage();
        Assert.True(message.ReadUntilTerminator(stream, stream.LengthAsInt() - 2));
        Assert.Equal("GET /a HTTP/1.1", message.GetFirstLine());
        Assert.Equal(12, message.GetSize());
        Assert.Equal(12, message.SizeSeen);
        Assert.Equal("12", message.LengthSeen);
        // GetName yields the Content-Type value for this header block.
        Assert.Equal("text/plain", message.GetName());
        // The header was added as "Host", so this lookup shows names match regardless of case.
        Assert.Equal("a:80", message.GetHeaderValue("host"));
        // Every character is ASCII, so bytes equal characters, and the position stops at the first
        // byte of Terminator.
        Assert.Equal(2 + header.Length, stream.PositionAsInt());
    }

    [Fact]
    public void HeaderBlockWithoutTerminatorIsLeftAlone()
    {
        BinaryBufferStream stream = new BinaryBufferStream(Encoding.UTF8.GetBytes("GET / HTTP/1.1" + Separator));
        stream.SetPosition(1);
        TestMessage message = new TestMessage();
        // With no terminator, the call fails, the position stays at 1 and no first line is
        // recorded.
        Assert.False(message.ReadUntilTerminator(stream, stream.LengthAsInt() - 1));
        Assert.Equal(1, stream.PositionAsInt());
        Assert.Null(message.GetFirstLine());
    }

    [Fact]
    public void AddHeaderIgnoresAnEmptyKey()
    {
        TestMessage message = new TestMessage();
        // Empty and null keys are dropped without an exception, and chaining still works.
        message.AddHeader("", "v").AddHeader(null, "v").AddHeader("k", "v");
        Assert.Single(message.GetHeaders());
        Assert.Equal("v", message.GetHeaderValue("k"));
    }

    [Fact]
    public void BodyComesOutInOrderAndInPieces()
    {
        TestMessage message = new TestMessage();
        Assert.True(message.Feed(1, 2, 3));
        Assert.True(message.Feed(4, 5));
        byte[] buffer = new byte[8];
        // The first call asks for 2 and gets 1 and 2; the second asks for 6 but only 3, 4 and 5
        // remain across both feeds, so it returns 3.
        Assert.Equal(2, message.Process(buffer, 0, 2));
        Assert.Equal(3, message.Process(buffer, 2, 6));
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 0, 0, 0 }, buffer);
    }

    [Fact]
    public async Task ProcessWaitsForLateBytesAndTimesOut()
    {
        TestMessage message = new TestMessage();
        byte[] buffer = new byte[4];
        message.SetTimeout(100);
        // With a 100 ms timeout and no body, Process throws rather than returning 0.
        Assert.Throws<TimeoutException>(() => message.Process(buffer, 0, 4));
        message.SetTimeout(5000);
        // The reader starts before any data exists; Feed after 50 ms wakes it, and it returns the
        // 1 byte available though 4 were asked for.
        Task<int> reading = Task.Run(() => message.Process(buffer, 0, 4));
        await Task.Delay(50);
        message.Feed(9);
        Assert.Equal(1, await reading);
        Assert.Equal(9, buffer[0]);
    }

    [Fact]
    public void DisposeDrainsAPendingMessageOnce()
    {
        TestMessage message = new TestMessage();
        message.Pending = true;
        message.Dispose();
        // The second Dispose adds no drain, so Receives stays at 1.
        message.Dispose();
        Assert.Equal(1, message.Receives);
        Assert.False(message.Feed(1));
        // After disposal Process returns 0 at once instead of waiting.
        Assert.Equal(0, message.Process(new byte[1], 0, 1));
    }
}
