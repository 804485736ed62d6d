/*
 * Unit tests for a set of small helpers: a cache indexed by two keys, escape handling in the JSON
 * string parser, GZip round trips over arrays and buffer streams, text conversion of primitives,
 * delayed and immediate scheduling, Unix-time conversion, name resolution and a typed value
 * handler used through its untyped interface. Scheduler, NameMapper and GZipHelper are used
 * through static calls, while the other helpers are created fresh in each test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

public class PartsTests
{
    /// <summary>
    /// Writes an int as four big-endian bytes and reads it back with the same byte order.
    /// </summary>
    class BigEndianIntHandler : BufferedValueHandler<int>
    {
        protected override int Write(BinaryBufferStream stream, int data)
        {
            stream.WriteInt32(data, true);
            // The returned count is the number of bytes written, which the handler test checks
            // through the interface.
            return 4;
        }

        protected override int Read(byte[] buffer, int offset, int length)
        {
            // Reads four bytes from offset and ignores length.
            return EndianCodec.BigEndian.ToInt32(buffer, offset);
        }
    }

    [Fact]
    public void DualKeyCacheFindsAndRemovesByEitherKey()
    {
        DualKeyCache<int, string, string> cache = new DualKeyCache<int, string, string>();
        Assert.True(cache.Add(1, "one", "first"));
        Assert.True(cache.TryGetByPrimary(1, out string value));
        Assert.Equal("first", value);
        Assert.True(cache.TryGetBySecondary("one", out value));
        Assert.Equal("first", value);
        // A duplicate secondary key is rejected and leaves nothing under the new primary key.
        Assert.False(cache.Add(2, "one", "second"));
        Assert.False(cache.ContainsPrimaryKey(2));
        // Removing by one key also removes the other, so primary key 1 is gone.
        Assert.True(cache.RemoveBySecondary("one", out value));
        Assert.False(cache.ContainsPrimaryKey(1));
        Assert.True(cache.Add(3, "three", "third"));
        Assert.True(cache.RemoveByPrimary(3, out value));
        Assert.False(cache.ContainsSecondaryKey("three"));
        Assert.False(cache.TryGetBySecondary("three", out value));
    }

    [Fact]
    public void JsonParserDecodesEscapedCharacters()
    {
        int i = 0;
        Dictionary<string, object> json = "{\"a\":\"x\\ny\\t\\u0041\\\"\"}".ParseObject(ref i, new StringBuilder(), null);
        Assert.Equal("x\ny\tA\"", json["a"]);
    }

    [Fact]
    public void GZipRoundTripsArraysAndStreams()
    {
        byte[] data = new byte[100000];
        for (int i = 0; i < data.Length; i++)
        {
            // Multiplying by 7 modulo 251 gives varied byte values rather than a constant.
            data[i] = (byte)(i * 7 % 251);
        }
        byte[] packed = GZipHelper.Compress(data);
        Assert.Equal(data, GZipHelper.Decompress(packed));

        // Compressing into one stream and decompressing its bytes into another must give back the
        // original data.
        BinaryBufferStream compressed = new BinaryBufferStream(16);
        GZipHelper.WriteCompressed(compressed, data);
        BinaryBufferStream plain = new BinaryBufferStream(16);
        GZipHelper.WriteDecompressed(plain, compressed.ToArray());
        Assert.Equal(data, plain.ToArray());
    }

    [Fact]
    public void PrimitiveConverterParsesPrimitivesAndStrings()
    {
        PrimitiveConverter converter = new PrimitiveConverter();
        Assert.True(converter.TryConvertFrom("42", typeof(int), out object value));
        Assert.Equal(42, value);
        Assert.True(converter.TryConvertFrom("true", typeof(bool), out value));
        Assert.Equal(true, value);
        // Formatting 2.5 to text and parsing it back must give 2.5 again.
        Assert.True(converter.TryConvertTo(2.5, out string text));
        Assert.True(converter.TryConvertFrom(text, typeof(double), out value));
        Assert.Equal(2.5, value);
        Assert.True(converter.TryConvertFrom("abc", typeof(string), out value));
        Assert.Equal("abc", value);
    }

    [Fact]
    public void PrimitiveConverterRejectsOtherTypesAndBadText()
    {
        PrimitiveConverter converter = new PrimitiveConverter();
        // Decimal is not handled, so the call fails and the out value is null.
        Assert.False(converter.TryConvertFrom("1", typeof(decimal), out object value));
        Assert.Null(value);
        Assert.False(converter.TryConvertFrom("x", typeof(int), out value));
        Assert.Null(value);
        // A plain object cannot be converted to text, so the out text is null.
        Assert.False(converter.TryConvertTo(new object(), out string text));
        Assert.Null(text);
    }

    [Fact]
    public async Task SchedulerRunsActionsOnceAfterTheDelay()
    {
        int runs = 0;
        TaskCompletionSource<bool> afterInt = new TaskCompletionSource<bool>();
        TaskCompletionSource<bool> afterSpan = new TaskCompletionSource<bool>();
        TaskCompletionSource<string> withState = new TaskCompletionSource<string>();
        Stopwatch watch = Stopwatch.StartNew();
        Scheduler.ScheduleAfter(50, () => { Interlocked.Increment(ref runs); afterInt.SetResult(true); });
        Scheduler.ScheduleAfter(TimeSpan.FromMilliseconds(50), () => afterSpan.SetResult(true));
        Scheduler.ScheduleWithState(50, "state", state => withState.SetResult(state));
        await afterInt.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // The bound is 40 rather than 50 to allow for timer imprecision.
        Assert.True(watch.ElapsedMilliseconds >= 40);
        await afterSpan.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal("state", await withState.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        await Task.Delay(100);
        // After 100 ms more, the counter is still 1, so the action did not repeat.
        Assert.Equal(1, runs);

        // RunAsync passes back the delegate's result.
        Assert.Equal(7, await Scheduler.RunAsync(() => 7));
        bool ran = false;
        await Scheduler.RunAsync(() => { ran = true; });
        Assert.True(ran);
        int got = 0;
        await Scheduler.RunWithStateAsync(3, state => got = state);
        Assert.Equal(3, got);
        Assert.True(Scheduler.GetInitializationTask().IsCompleted);
    }

    [Fact]
    public void UnixTimeIsMillisecondsSinceTheEpoch()
    {
        // 16 minutes 40 seconds is 1000 seconds, or 1,000,000 ms after the epoch.
        Assert.Equal(1000000u, new DateTime(1970, 1, 1, 0, 16, 40, DateTimeKind.Utc).ToUnixTime());
        Assert.Equal(1000000u, new DateTimeOffset(1970, 1, 1, 0, 16, 40, TimeSpan.Zero).ToUnixTime());
    }

    [Fact]
    public void NameMapperResolvesKnownSharedAndUnknownKeys()
    {
        Assert.Equal("1471082905", NameMapper.ResolveName("1471083326"));
        // These two different keys resolve to the same name.
        Assert.Equal("1471083451", NameMapper.ResolveName("1471085833"));
        Assert.Equal("1471083451", NameMapper.ResolveName("1471086074"));
        // A key with no entry resolves to a fallback name instead of failing.
        Assert.Equal("1471082644", NameMapper.ResolveName("unknown"));
        // A null key throws NullReferenceException rather than an argument exception.
        Assert.Throws<NullReferenceException>(() => NameMapper.ResolveName(null));
    }

    [Fact]
    public void ValueHandlerWritesAndReadsItsTypeAndRejectsOthers()
    {
        IValueHandler handler = new BigEndianIntHandler();
        BinaryBufferStream stream = new BinaryBufferStream(8);
        Assert.Equal(4, handler.Write(stream, 77));
        Assert.Equal(77, handler.Read(stream.GetBuffer(), 0, 4));
        // The untyped Write rejects a value that is not an int with InvalidCastException.
        Assert.Throws<InvalidCastException>(() => handler.Write(stream, "77"));
    }
}
