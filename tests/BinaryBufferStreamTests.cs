/*
 * Checks BinaryBufferStream end to end: growth past capacity, seeking and range copies, byte order
 * per call and by default, typed values, strings, byte arrays and null markers, packages and
 * objects in the four SerializationFormat values, async variants, and how disposal, leave-open and
 * release hand storage back to BufferPool. Most tests write values, rewind with MoveToStart and
 * read them back in the same order with the same byte-order flags.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Xunit;

// EndianCodec's default order and the shared pool are global, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BinaryBufferStreamTests
{
    [Serializable]
    public class Point : IPackage
    {
        public int X { get; set; }

        public string Name { get; set; }

        public void WriteTo(BinaryBufferStream stream)
        {
            // A null byte-order flag means EndianCodec's default order.
            stream.WriteInt32(X, null).WriteString(Name);
        }

        public void ReadFrom(BinaryBufferStream stream)
        {
            X = stream.ReadInt32(null);
            Name = stream.ReadString();
        }
    }

    [Fact]
    public void WritePastCapacityGrowsAndKeepsWhatWasWritten()
    {
        using (BinaryBufferStream stream = new BinaryBufferStream(4))
        {
            byte[] data = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            stream.Write(data, 0, 3);
            stream.Write(data, 3, 7);
            // Capacity 4 is exceeded by the second write, so the stream must grow while keeping
            // the first three bytes.
            Assert.True(stream.Capacity() >= 10);
            Assert.Equal(data, stream.ToArray());
        }
    }

    [Fact]
    public void ReadSeekAndCopyRanges()
    {
        BinaryBufferStream stream = new BinaryBufferStream(Encoding.UTF8.GetBytes("hello world"));
        byte[] read = new byte[5];
        Assert.Equal(5, stream.Read(read, 0, 5));
        Assert.Equal("hello", Encoding.UTF8.GetString(read));
        // After reading five bytes the position is 5, so one more from Current gives 6; from the
        // end of the 11 bytes, -3 gives 8.
        Assert.Equal(6, stream.Seek(1, SeekOrigin.Current));
        Assert.Equal(8, stream.Seek(-3, SeekOrigin.End));
        // Only three bytes remain, so a five-byte request returns 3; at the end Read returns 0 and
        // ReadByte -1.
        Assert.Equal(3, stream.Read(read, 0, 5));
        Assert.Equal(0, stream.Read(read, 0, 5));
        Assert.Equal(-1, stream.ReadByte());
        Assert.True(stream.CanRead);
        Assert.Equal(2, stream.Seek(2, SeekOrigin.Begin));
        Assert.Equal("llo", stream.GetStringRange(2, 3));
        Assert.Equal(Encoding.UTF8.GetBytes("wo"), stream.CopyRange(6, 2));
        // Assert.Throws matches the exact type, so SetLength must throw a plain Exception, not a
        // subclass.
        Assert.Throws<Exception>(() => stream.SetLength(12));
    }

    [Fact]
    public void ByteOrderFollowsTheFlagAndTheDefault()
    {
        BinaryBufferStream stream = new BinaryBufferStream(16);
        // true writes 01 02 03 04 and false 04 03 02 01, so true means big-endian; null follows
        // the default, little here and big after SetDefaultOrder.
        stream.WriteInt32(0x01020304, true).WriteInt32(0x01020304, false).WriteInt32(0x01020304, null);
        EndianCodec.SetDefaultOrder(EndianType.Big);
        try
        {
            stream.WriteInt32(0x01020304, null);
        }
        finally
        {
            // Restored in finally because the default is process-wide and later tests expect
            // little-endian.
            EndianCodec.SetDefaultOrder(EndianType.Little);
        }
        Assert.Equal(new byte[] { 1, 2, 3, 4, 4, 3, 2, 1, 4, 3, 2, 1, 1, 2, 3, 4 }, stream.ToArray());
        stream.MoveToStart();
        Assert.Equal(0x01020304, stream.ReadInt32(true));
        Assert.Equal(0x01020304, stream.ReadInt32(false));
    }

    [Fact]
    public void TypedValuesRoundTrip()
    {
        BinaryBufferStream stream = new BinaryBufferStream(8);
        DateTime when = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
        // Each value is read back with the flag it was written with; capacity 8 is far below what
        // this chain writes, so growth is exercised too.
        stream.WriteInt16(-2, true).WriteUInt16(65000, false).WriteInt32(-3, null).WriteUInt32(4000000000, true)
            .WriteInt64(-5, false).WriteUInt64(ulong.MaxValue - 1, null).WriteChar('é', true).WriteSingle(1.5f, false)
            .WriteDouble(-2.25, true).WriteBoolean(true).WriteByte(7).WriteDateTime(when)
            .WriteTimeSpan(TimeSpan.FromMinutes(3));
        stream.MoveToStart();
        Assert.Equal(-2, stream.ReadInt16(true));
        Assert.Equal(65000, stream.ReadUInt16(false));
        Assert.Equal(-3, stream.ReadInt32(null));
        Assert.Equal(4000000000, stream.ReadUInt32(true));
        Assert.Equal(-5, stream.ReadInt64(false));
        Assert.Equal(ulong.MaxValue - 1, stream.ReadUInt64(null));
        Assert.Equal('é', stream.ReadChar(true));
        Assert.Equal(1.5f, stream.ReadSingle(false));
        Assert.Equal(-2.25, stream.ReadDouble(true));
        Assert.True(stream.ReadBoolean());
        Assert.Equal(7, stream.ReadByte());
        DateTime read = stream.ReadDateTime();
        Assert.Equal(when, read);
        // DateTime equality ignores Kind, so Kind is checked separately to show it survives the
        // round trip.
        Assert.Equal(DateTimeKind.Utc, read.Kind);
        Assert.Equal(TimeSpan.FromMinutes(3), stream.ReadTimeSpan());
    }

    [Fact]
    public void StringsByteArraysSegmentsAndNullMarkers()
    {
        BinaryBufferStream stream = new BinaryBufferStream(64);
        stream.WriteString(null).WriteString("").WriteString("héllo").WriteByteArray(null)
            .WriteByteArray(new byte[] { 9, 8 }).WriteByteArray(null).WriteByteArray(new byte[] { 5, 6, 7 })
            .WriteNullable<string>(null).WriteNullable("x");
        stream.MoveToStart();
        Assert.Null(stream.ReadString());
        Assert.Equal("", stream.ReadString());
        Assert.Equal("héllo", stream.ReadString());
        Assert.Null(stream.ReadByteArray());
        Assert.Equal(new byte[] { 9, 8 }, stream.ReadByteArray());
        // The marker written by WriteByteArray(null) makes TryReadSegment return false; the next
        // call returns the offset and count of 5 6 7, and the test moves past them itself.
        Assert.False(stream.TryReadSegment(out int offset, out int count));
        Assert.True(stream.TryReadSegment(out offset, out count));
        Assert.Equal(new byte[] { 5, 6, 7 }, stream.CopyRange(offset, count));
        stream.SetPosition(offset + count);
        // WriteNullable(null) reads back as true and a non-null value as false; the "x" itself is
        // left unread.
        Assert.True(stream.ReadNullFlag());
        Assert.False(stream.ReadNullFlag());
    }

    [Fact]
    public void CountsPastTheDataAndBadMarkersThrow()
    {
        BinaryBufferStream stream = new BinaryBufferStream(16);
        // Each count claims 10 bytes but only one follows, so both reads run past the end of the
        // data.
        stream.WriteInt32(10, null).WriteByte(1).WriteInt32(10, null).WriteByte(2);
        stream.MoveToStart();
        Assert.Throws<EndOfStreamException>(() => stream.ReadString());
        Assert.Throws<EndOfStreamException>(() => stream.ReadByteArray());
        // Reading a null flag from these bytes must throw exactly Exception.
        Assert.Throws<Exception>(() => stream.ReadNullFlag());
    }

    [Fact]
    public void PackagesRoundTripWithNull()
    {
        BinaryBufferStream stream = new BinaryBufferStream(16);
        stream.WritePackage(new Point { X = 4, Name = "p" }).WritePackage<Point>(null);
        stream.MoveToStart();
        Point read = stream.ReadPackage<Point>();
        Assert.Equal(4, read.X);
        Assert.Equal("p", read.Name);
        Assert.Null(stream.ReadPackage<Point>());
    }

    [Theory]
    [InlineData(SerializationFormat.Binary)]
    [InlineData(SerializationFormat.Xml)]
    [InlineData(SerializationFormat.Json)]
    [InlineData(SerializationFormat.Custom)]
    public void ObjectsRoundTripInEachFormat(SerializationFormat format)
    {
        BinaryBufferStream stream = new BinaryBufferStream(16);
        // The trailing 99 checks that each object read, null included, consumes exactly the bytes
        // its write produced.
        stream.WriteObject(new Point { X = 3, Name = "p" }, format).WriteObject(null, format).WriteInt32(99, null);
        stream.MoveToStart();
        Point read = stream.ReadObject<Point>(format);
        Assert.Equal(3, read.X);
        Assert.Equal("p", read.Name);
        Assert.Null(stream.ReadObject<Point>(format));
        Assert.Equal(99, stream.ReadInt32(null));
    }

    [Fact]
    public void UndefinedFormatThrowsAndWritesNothing()
    {
        BinaryBufferStream stream = new BinaryBufferStream(16);
        // (SerializationFormat)9 names no member; the throw must come before any byte is written,
        // so Length stays 0.
        Assert.Throws<Exception>(() => stream.WriteObject(new Point(), (SerializationFormat)9));
        Assert.Equal(0, stream.Length);
        // These eight bytes give ReadObject something to read, so the expected throw is exactly
        // Exception and not an end-of-stream one.
        stream.WriteInt32(5, null).WriteInt32(0, null);
        stream.MoveToStart();
        Assert.Throws<Exception>(() => stream.ReadObject<Point>((SerializationFormat)9));
    }

    [Fact]
    public async Task AsyncVariantsRoundTrip()
    {
        BinaryBufferStream stream = new BinaryBufferStream(64);
        await stream.WriteInt32Async(5, true);
        await stream.WriteStringAsync("a");
        await stream.WriteDateTimeAsync(new DateTime(2020, 1, 2));
        await stream.WriteObjectAsync(new Point { X = 2 }, SerializationFormat.Json);
        await stream.MoveToStartAsync();
        Assert.Equal(5, await stream.ReadInt32Async(true));
        Assert.Equal("a", await stream.ReadStringAsync());
        Assert.Equal(new DateTime(2020, 1, 2), await stream.ReadDateTimeAsync());
        Assert.Equal(2, (await stream.ReadObjectAsync<Point>(SerializationFormat.Json)).X);
    }

    [Fact]
    public void DisposeReturnsStorageToTheSharedPoolAndCloses()
    {
        // Each test uses its own capacity, 1234 to 1237, because the shared pool keys its stacks
        // by length, so arrays from other tests cannot interfere.
        BinaryBufferStream first = new BinaryBufferStream(1234);
        byte[] storage = first.GetBuffer();
        first.Dispose();
        Assert.False(first.IsOpen());
        Assert.Throws<ObjectDisposedException>(() => first.ReadInto(new byte[1]));
        using (BinaryBufferStream second = new BinaryBufferStream(1234))
        {
            // Disposing returned the storage to the shared pool, so a new stream of the same
            // capacity gets the very same array.
            Assert.Same(storage, second.GetBuffer());
        }
    }

    [Fact]
    public void LeaveOpenReferencesAndReleaseToPool()
    {
        BinaryBufferStream stream = new BinaryBufferStream(1235);
        stream.SetLeaveOpen(true);
        stream.Dispose();
        Assert.True(stream.IsOpen());
        stream.SetLeaveOpen(false);
        // Clearing leave-open after an earlier Dispose closes the stream at once.
        Assert.False(stream.IsOpen());

        BinaryBufferStream shared = new BinaryBufferStream(1236);
        byte[] kept = shared.GetBuffer();
        shared.ReleaseReference();
        Assert.False(shared.IsOpen());
        // ReleaseReference closes the stream without giving its array to the shared pool, so a
        // rent of 1236 gets a different array.
        Assert.NotSame(kept, BufferPool.GetShared().Rent(1236, false));

        BufferPool pool = new BufferPool();
        BinaryBufferStream released = new BinaryBufferStream(1237);
        byte[] storage = released.GetBuffer();
        released.ReleaseToPool(pool);
        Assert.False(released.IsOpen());
        // ReleaseToPool gives the array to the pool passed in, not the shared one.
        Assert.Same(storage, pool.Rent(1237, false));
    }

    [Fact]
    public void PoolLendsReturnedArraysAndClearsOnRequest()
    {
        BufferPool pool = new BufferPool();
        byte[] array = pool.Rent(10, false);
        array[0] = 7;
        pool.Return(array);
        Assert.Same(array, pool.Rent(10, false));
        // Renting with clear false hands back old contents, so the 7 survives; with clear true
        // they are zeroed.
        Assert.Equal(7, array[0]);
        pool.Return(array);
        Assert.Same(array, pool.Rent(10, true));
        Assert.Equal(0, array[0]);
    }
}
