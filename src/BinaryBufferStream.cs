/*
 * Keeps bytes in an in-memory array and offers them both as a seekable Stream and as a binary
 * reader and writer for primitives, strings, byte segments, nullable packages, dates and
 * serialized objects. Two cursors drive everything: position is where the next read or write
 * happens, and length is the end of valid data, while storage may be larger than length. Writes
 * grow storage when position plus count would pass its end, then push length forward; reads take
 * bytes from position and advance it. Storage is either rented from BufferPool or wraps a caller's
 * array, and the pooled flag, the references count and leaveOpen decide when Dispose or
 * ReleaseToPool hand the array back and clear the object. The Async methods run the same
 * synchronous calls through Task.Run against that one shared cursor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

[ComVisible(true), SerializableInfo(Mode = SerializableMode.Custom)]
public sealed partial class BinaryBufferStream : Stream, IBinaryBuffer
{
    /// <summary>
    /// True only for the renting constructor; Resize, ReleaseToPool and Dispose hand storage to a
    /// pool only when this is set, so a wrapped caller array is never given to a pool.
    /// </summary>
    readonly bool pooled;
    /// <summary>
    /// Backing array; its Length is the capacity, and only bytes before length hold written data.
    /// Resize swaps in a new array and ResetState sets it to null.
    /// </summary>
    byte[] storage;
    /// <summary>
    /// Release count that starts at one; the decrement that brings it to zero in ReleaseReference,
    /// ReleaseToPool or a pooled Dispose is the one that clears the object.
    /// </summary>
    int references = 1;
    /// <summary>
    /// While true, Dispose and ReleaseToPool return at once without releasing anything;
    /// SetLeaveOpen sets it and ResetState clears it.
    /// </summary>
    bool leaveOpen;
    /// <summary>
    /// Rents storage from the shared BufferPool with the given capacity, passing clearBuffer on to
    /// the rent call; length and position start at zero, so the stream begins empty.
    /// </summary>
    public BinaryBufferStream(int capacity = 65536, bool clearBuffer = false)
    {
        pooled = true;
        storage = BufferPool.GetShared().Rent(capacity, clearBuffer);
        isOpen = true;
    }
    /// <summary>
    /// Wraps the caller's array without copying, with length set to the whole array and position at
    /// zero, so the contents are readable at once; pooled stays false, so Dispose never hands this
    /// array to a pool.
    /// </summary>
    public BinaryBufferStream(byte[] buffer)
    {
        storage = buffer ?? throw new ArgumentNullException(MessageLookup.DecodeString(1471081406));
        length = buffer.Length;
        isOpen = true;
    }
    /// <summary>
    /// Multiplier Write uses to grow storage; it is static, so one setting applies to every
    /// instance.
    /// </summary>
    private static float growthFactor = 1.50f;
    public static float GrowthFactor()
    {
        return growthFactor;
    }
    /// <summary>
    /// Clamps values below 1.5 up to 1.5, so growth stays at least 1.5 times; setting 1.2 stores
    /// 1.5, and setting 2.0 stores 2.0.
    /// </summary>
    public static void GrowthFactor(float value)
    {
        if (value < 1.50f)
        {
            value = 1.50f;
        }
        growthFactor = value;
    }
    /// <summary>
    /// Returns the live backing array, not a copy; only bytes before Length are written data, and a
    /// later Write that grows storage replaces this array, so a reference taken earlier no longer
    /// sees new writes.
    /// </summary>
    public byte[] GetBuffer()
    {
        return storage;
    }
    public override bool CanRead
    {
        get
        {
            return isOpen;
        }
    }
    /// <summary>
    /// Can be negative when position was moved past length through Seek or Position; Read treats a
    /// zero or negative result as end of data.
    /// </summary>
    public int UnreadBytes()
    {
        return LengthAsInt() - PositionAsInt();
    }
    /// <summary>
    /// The long form of UnreadBytes, using the fields without narrowing them to int.
    /// </summary>
    public long RemainingLength()
    {
        return length - position;
    }
    public override bool CanSeek
    {
        get
        {
            return isOpen;
        }
    }
    public override bool CanWrite
    {
        get
        {
            return isOpen;
        }
    }
    public int Capacity()
    {
        return storage.Length;
    }
    /// <summary>
    /// Room left between position and the end of storage before the next Write has to grow it; with
    /// capacity 100 and position 90 it is 10.
    /// </summary>
    public int AvailableCapacity()
    {
        return Capacity() - PositionAsInt();
    }
    public bool IsLeaveOpen()
    {
        return leaveOpen;
    }
    /// <summary>
    /// Narrows length to int for the array and encoding calls that take int offsets.
    /// </summary>
    public int LengthAsInt()
    {
        return (int)length;
    }
    /// <summary>
    /// End of valid data; Write raises it to position when writing past it, SetLength sets it
    /// directly and ResetStream and ResetState zero it.
    /// </summary>
    long length;
    public override long Length
    {
        get
        {
            return length;
        }
    }
    public int PositionAsInt()
    {
        return (int)position;
    }
    /// <summary>
    /// Sets the cursor with no bounds check; every typed reader advances through this or the
    /// position field.
    /// </summary>
    public void SetPosition(int value)
    {
        position = value;
    }
    /// <summary>
    /// Cursor shared by every read and write; Seek and Position accept any value, including
    /// negative ones or values past length.
    /// </summary>
    long position;
    public override long Position
    {
        get
        {
            return position;
        }
        set
        {
            position = value;
        }
    }
    /// <summary>
    /// Cleared only by ResetState; most operations throw ObjectDisposedException once it is false,
    /// and CanRead, CanSeek and CanWrite report it.
    /// </summary>
    bool isOpen;
    public bool IsOpen()
    {
        return isOpen;
    }
    /// <summary>
    /// When this call brings the count to zero, only ResetState runs, so storage is dropped without
    /// being handed to any pool, unlike ReleaseToPool and the pooled Dispose path.
    /// </summary>
    public void ReleaseReference()
    {
        if (System.Threading.Interlocked.Decrement(ref references) == 0)
        {
            ResetState();
        }
    }
    /// <summary>
    /// Zeros the whole array, including bytes past length, but leaves length and position as they
    /// are.
    /// </summary>
    public void ClearBuffer()
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        Array.Clear(storage, 0, storage.Length);
    }
    [FlushOptOut]
    public override void Flush()
    {
    }
    public override int Read(byte[] buffer, int offset, int count)
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        // Returns at most count bytes, fewer near the end. Returns 0 when position is at or past
        // length.
        int read = length - position > count ? count : UnreadBytes();
        if (read <= 0)
        {
            return 0;
        }
        Array.Copy(storage, position, buffer, offset, read);
        position += read;
        return read;
    }
    public int ReadInto(byte[] buffer)
    {
        return Read(buffer, 0, buffer.Length);
    }
    /// <summary>
    /// Allocates a new array of count bytes and reads into it; the return value can be smaller than
    /// count near the end, and the tail of the array then stays zero.
    /// </summary>
    public int ReadBytesOut(out byte[] buffer, int count)
    {
        buffer = new byte[count];
        return Read(buffer, 0, buffer.Length);
    }
    /// <summary>
    /// Returns the byte as 0 to 255, or -1 at or past length, as Stream requires; ReadNullFlag and
    /// ReadByteArray use it for their one-byte markers.
    /// </summary>
    public override int ReadByte()
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        if (position >= length)
        {
            return -1;
        }
        var value = storage[position];
        position++;
        return value;
    }
    /// <summary>
    /// Empties the stream logically by zeroing both cursors; the bytes stay in storage until they
    /// are overwritten or ClearBuffer runs.
    /// </summary>
    public void ResetStream()
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        position = 0;
        length = 0;
    }
    /// <summary>
    /// Sets position with no range check, so it can land before zero or past length; End is
    /// relative to length, not to capacity, so offset -4 from End points at the last four written
    /// bytes.
    /// </summary>
    public override long Seek(long offset, SeekOrigin origin)
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        switch (origin)
        {
            case SeekOrigin.Begin:
                position = offset;
                break;
            case SeekOrigin.Current:
                position += offset;
                break;
            case SeekOrigin.End:
                position = length + offset;
                break;
        }
        return position;
    }
    /// <summary>
    /// Returns this so the move can be chained with the writer methods.
    /// </summary>
    public BinaryBufferStream MoveTo(int target)
    {
        Position = target;
        return this;
    }
    public BinaryBufferStream MoveToEnd()
    {
        Position = Length;
        return this;
    }
    public BinaryBufferStream MoveToStart()
    {
        Position = 0;
        return this;
    }
    /// <summary>
    /// Always allocates a plain new array of size bytes; with keepData it copies the full old array
    /// into it, so size must be at least the old capacity. Position and length are left as they
    /// are.
    /// </summary>
    public void Resize(int size, bool keepData)
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        byte[] newBuffer = new byte[size];
        if (keepData)
        {
            Array.Copy(storage, 0, newBuffer, 0, storage.Length);
        }
        // A pooled stream gives its old array back to the shared pool here, since storage is
        // replaced right after.
        if (pooled)
        {
            BufferPool.GetShared().Return(storage);
        }
        storage = newBuffer;
    }
    /// <summary>
    /// Setting false also disposes the stream at once, because leaveOpen no longer blocks Dispose.
    /// </summary>
    public void SetLeaveOpen(bool value)
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        leaveOpen = value;
        if (value == false)
        {
            this.Dispose();
        }
    }
    /// <summary>
    /// Only moves the length marker inside the existing array and never grows storage; values above
    /// capacity throw. Position is not adjusted.
    /// </summary>
    public override void SetLength(long value)
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        if (value > storage.Length)
        {
            throw new Exception(MessageLookup.DecodeString(1471081397));
        }
        length = value;
    }
    /// <summary>
    /// Copies straight from storage, so the range is checked against the array's size rather than
    /// length; bytes past length can be returned.
    /// </summary>
    public byte[] CopyRange(int start, int count)
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        byte[] result = new byte[count];
        Array.Copy(storage, start, result, 0, result.Length);
        return result;
    }
    /// <summary>
    /// Copies exactly the written bytes from 0 to Length into a new array, independent of the
    /// cursor.
    /// </summary>
    public byte[] ToArray()
    {
        return CopyRange(0, LengthAsInt());
    }
    public byte[] CopyFrom(int start)
    {
        return CopyRange(start, LengthAsInt() - start);
    }
    /// <summary>
    /// Decodes all bytes up to Length as UTF-8, ignoring the cursor.
    /// </summary>
    public override string ToString()
    {
        return GetStringRange(0, LengthAsInt());
    }
    public string GetStringRange(int start, int count)
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        return Encoding.UTF8.GetString(storage, start, count);
    }
    /// <summary>
    /// Decodes from start up to Length as UTF-8; with length 10 and start 4 it decodes 6 bytes.
    /// </summary>
    public string GetStringFrom(int start)
    {
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        return Encoding.UTF8.GetString(storage, start, LengthAsInt() - start);
    }
    /// <summary>
    /// A zero count returns before the open check, so it does nothing even after the stream is
    /// closed.
    /// </summary>
    public override void Write(byte[] buffer, int offset, int count)
    {
        if (count == 0)
        {
            return;
        }
        if (!isOpen)
        {
            throw new ObjectDisposedException(this.GetType().FullName);
        }
        // Grows only when the bytes left from position to the end of storage are fewer than count.
        if (storage.Length - position < count)
        {
            // Simplifies to position plus count, the size the array must reach. Example: capacity
            // 100, position 90, count 30 needs 120.
            int required = storage.Length + count - (storage.Length - (int)position);
            int newSize = storage.Length;
            // Multiplies until the target fits: 100 becomes 150 with the default factor of 1.5,
            // which covers 120, so one step is enough.
            while (required > newSize)
            {
                // The Max keeps tiny arrays growing: for size 1, 1 times 1.5 truncates back to 1,
                // so newSize + 1 gives 2 and the loop still ends.
                newSize = Math.Max((int)(newSize * growthFactor), newSize + 1);
            }
            Resize(newSize, true);
        }
        Array.Copy(buffer, offset, storage, position, count);
        position += count;
        // Writing inside the existing data leaves length alone; writing past it raises length to
        // the new position.
        length = Math.Max(position, length);
    }
    public void WriteBytes(byte[] buffer)
    {
        Write(buffer, 0, buffer.Length);
    }
    /// <summary>
    /// Same release path as Dispose, but hands storage to the given pool instead of the shared one
    /// and does not call the base Stream Dispose.
    /// </summary>
    public void ReleaseToPool(BufferPool pool)
    {
        if (leaveOpen)
        {
            return;
        }
        // A stream built over a caller array is not pooled, so nothing happens here for it and it
        // stays open.
        if (pooled && System.Threading.Interlocked.Decrement(ref references) == 0)
        {
            GC.SuppressFinalize(this);
            pool.Return(storage);
            ResetState();
        }
    }
    /// <summary>
    /// With leaveOpen set, this returns without calling the base Dispose. For a stream that is not
    /// pooled, only the base Dispose runs, so isOpen and storage are left as they are.
    /// </summary>
    protected sealed override void Dispose(bool disposing)
    {
        if (leaveOpen)
        {
            return;
        }
        // The count is taken down atomically, so only one caller reaches zero and returns storage
        // to the pool once.
        if (pooled && System.Threading.Interlocked.Decrement(ref references) == 0)
        {
            GC.SuppressFinalize(this);
            BufferPool.GetShared().Return(storage);
            ResetState();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Puts the object in its closed state: every operation that checks isOpen then throws
    /// ObjectDisposedException, and storage becomes null.
    /// </summary>
    private void ResetState()
    {
        leaveOpen = false;
        isOpen = false;
        position = 0;
        length = 0;
        storage = null;
    }
    /// <summary>
    /// Reads what WriteSegment or WriteByteArray wrote: a marker byte, where 0 means null, then an
    /// Int32 count in the default byte order, then the bytes. Any marker other than 0, including
    /// the -1 returned at the end of data, goes on to read a count.
    /// </summary>
    public byte[] ReadByteArray()
    {
        if (ReadByte()== 0)
        {
            return null;
        }
        else
        {
            int count = ReadInt32(null);
            // A negative count or one longer than the remaining data throws EndOfStreamException
            // before any copy, so a bad prefix cannot make the array copy overrun.
            if (count < 0 || count > UnreadBytes())
            {
                throw new EndOfStreamException();
            }
            byte[] result = new byte[count];
            Array.Copy(GetBuffer(), PositionAsInt(), result, 0, count);
            SetPosition(PositionAsInt() + count);
            return result;
        }
    }
    /// <summary>
    /// Reads the same marker and count as ReadByteArray but copies nothing: offset points at the
    /// data inside GetBuffer, and position is left at its start, so the caller must advance by
    /// count before reading on.
    /// </summary>
    public bool TryReadSegment(out int offset, out int count)
    {
        if (ReadByte() == 0)
        {
            offset = 0;
            count = 0;
            return false;
        }
        else
        {
            count = ReadInt32(null);
            if (count < 0 || count > UnreadBytes())
            {
                throw new EndOfStreamException();
            }
            offset = PositionAsInt();
            return true;
        }
    }
    /// <summary>
    /// Writes marker 0 for a null buffer and nothing else; otherwise marker 1, the count as an
    /// Int32 in the default order, then count bytes from offset. Five bytes plus the data in all,
    /// as long as the default codec writes four bytes for an Int32.
    /// </summary>
    public BinaryBufferStream WriteSegment(byte[] buffer, int offset, int count)
    {
        if (buffer == null)
        {
            WriteByte(0);
        }
        else
        {
            WriteByte(1);
            WriteInt32(count, null);
            Write(buffer, offset, count);
        }
        return this;
    }
    /// <summary>
    /// A null array goes to WriteSegment as null, which writes only the 0 marker; otherwise the
    /// whole array is written as one segment.
    /// </summary>
    public BinaryBufferStream WriteByteArray(byte[] buffer)
    {
        if (buffer == null)
        {
            return WriteSegment(buffer, 0, 0);
        }
        else
        {
            return WriteSegment(buffer, 0, buffer.Length);
        }
    }
    /// <summary>
    /// A null bigEndian uses the codec from EndianCodec.GetDefault, true uses BigEndian and false
    /// uses LittleEndian; the writer must make the same choice. Four bytes are read at position
    /// with no length check, and position moves on by 4. The other fixed-size readers below follow
    /// the same scheme with their own sizes.
    /// </summary>
    public int ReadInt32(bool? bigEndian)
    {
        int value; if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToInt32(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToInt32(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToInt32(GetBuffer(), PositionAsInt());
        }
        position += 4;
        return value;
    }
    /// <summary>
    /// Writes through WriteBytes, so storage grows as needed and length moves forward; the
    /// bigEndian choice is made the same way as in ReadInt32.
    /// </summary>
    public BinaryBufferStream WriteInt32(int value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Same pattern as ReadInt32, reading and skipping 2 bytes.
    /// </summary>
    public short ReadInt16(bool? bigEndian)
    {
        short value; if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToInt16(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToInt16(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToInt16(GetBuffer(), PositionAsInt());
        }
        SetPosition(PositionAsInt() + 2);
        return value;
    }
    public BinaryBufferStream WriteInt16(short value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Same pattern as ReadInt32, reading and skipping 8 bytes.
    /// </summary>
    public long ReadInt64(bool? bigEndian)
    {
        long value; if (bigEndian.HasValue)

        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToInt64(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToInt64(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToInt64(GetBuffer(), PositionAsInt());
        }
        SetPosition(PositionAsInt() + 8);
        return value;
    }
    public BinaryBufferStream WriteInt64(long value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Always uses the default codec and advances exactly one byte, so it pairs with WriteBoolean
    /// only as long as that codec writes one byte for a bool.
    /// </summary>
    public bool ReadBoolean()
    {
        bool value = EndianCodec.GetDefault().ToBoolean(GetBuffer(), PositionAsInt());
        SetPosition(PositionAsInt() + 1);
        return value;
    }
    public BinaryBufferStream WriteBoolean(bool value)
    {
        WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        return this;
    }
    /// <summary>
    /// Wraps the value in a one-byte array and goes through Write, so growth and the length update
    /// work as for any other write.
    /// </summary>
    public BinaryBufferStream WriteByte(byte value)
    {
        Write(new byte[] { value }, 0, 1);
        return this;
    }
    /// <summary>
    /// Reads the Int32 byte-count prefix in the default order; any negative count gives null,
    /// matching the -1 WriteString writes for null. A count of 0 gives an empty string.
    /// </summary>
    public string ReadString()
    {
        int count = ReadInt32(null);
        if (count < 0)
        {
            return null;
        }
        // Checked before decoding, so a count larger than the remaining data throws
        // EndOfStreamException and position stays just after the prefix.
        if (count > UnreadBytes())
        {
            throw new EndOfStreamException();
        }
        string text = Encoding.UTF8.GetString(GetBuffer(), PositionAsInt(), count);
        SetPosition(PositionAsInt() + count);
        return text;
    }
    /// <summary>
    /// The prefix is the UTF-8 byte count, not the character count: "é" encodes to 2 bytes, so it
    /// writes 2 and then those 2 bytes.
    /// </summary>
    public BinaryBufferStream WriteString(string text)
    {
        if (text == null)
        {
            WriteInt32(-1, null);
        }
        else
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            WriteInt32(bytes.Length, null);
            WriteBytes(bytes);
        }
        return this;
    }
    /// <summary>
    /// Writes only the encoded bytes with no length prefix, so a reader has to know the byte count
    /// some other way; a null encoding falls back to UTF-8.
    /// </summary>
    public BinaryBufferStream WriteStringEncoded(string text, Encoding encoding)
    {
        WriteBytes((encoding ?? Encoding.UTF8).GetBytes(text));
        return this;
    }
    /// <summary>
    /// Same pattern as ReadInt32, reading a char from 2 bytes.
    /// </summary>
    public char ReadChar(bool? bigEndian)
    {
        char value; if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToChar(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToChar(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToChar(GetBuffer(), PositionAsInt());
        }
        SetPosition(PositionAsInt() + 2);
        return value;
    }
    public BinaryBufferStream WriteChar(char value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Same pattern as ReadInt32, reading and skipping 8 bytes.
    /// </summary>
    public double ReadDouble(bool? bigEndian)
    {
        double value; if (bigEndian.HasValue)

        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToDouble(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToDouble(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToDouble(GetBuffer(), PositionAsInt());
        }
        SetPosition(PositionAsInt() + 8);
        return value;
    }
    public BinaryBufferStream WriteDouble(double value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Same pattern as ReadInt32, reading and skipping 4 bytes.
    /// </summary>
    public float ReadSingle(bool? bigEndian)
    {
        float value;
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToSingle(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToSingle(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToSingle(GetBuffer(), PositionAsInt());
        }
        SetPosition(PositionAsInt() + 4);
        return value;
    }
    public BinaryBufferStream WriteSingle(float value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Same pattern as ReadInt32, reading and skipping 2 bytes.
    /// </summary>
    public ushort ReadUInt16(bool? bigEndian)
    {
        ushort value;
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToUInt16(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToUInt16(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToUInt16(GetBuffer(), PositionAsInt());
        }
        SetPosition(PositionAsInt() + 2);
        return value;
    }
    public BinaryBufferStream WriteUInt16(ushort value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Same pattern as ReadInt32, reading and skipping 4 bytes.
    /// </summary>
    public uint ReadUInt32(bool? bigEndian)
    {
        uint value;
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToUInt32(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToUInt32(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToUInt32(GetBuffer(), PositionAsInt());
        }
        SetPosition(PositionAsInt() + 4);
        return value;
    }
    public BinaryBufferStream WriteUInt32(uint value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Same pattern as ReadInt32, reading and skipping 8 bytes.
    /// </summary>
    public ulong ReadUInt64(bool? bigEndian)
    {
        ulong value;
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                value = EndianCodec.BigEndian.ToUInt64(GetBuffer(), PositionAsInt());
            }
            else
            {
                value = EndianCodec.LittleEndian.ToUInt64(GetBuffer(), PositionAsInt());
            }
        }
        else
        {
            value = EndianCodec.GetDefault().ToUInt64(GetBuffer(), PositionAsInt());
        }
        SetPosition(PositionAsInt() + 8);
        return value;
    }
    public BinaryBufferStream WriteUInt64(ulong value, bool? bigEndian)
    {
        if (bigEndian.HasValue)
        {

            if (bigEndian.GetValueOrDefault())
            {
                WriteBytes(EndianCodec.BigEndian.GetBytes(value));
            }
            else
            {
                WriteBytes(EndianCodec.LittleEndian.GetBytes(value));
            }
        }
        else
        {
            WriteBytes(EndianCodec.GetDefault().GetBytes(value));
        }
        return this;
    }
    /// <summary>
    /// Returns true when the marker is 0, meaning null, and false when it is 1; any other byte,
    /// including the -1 returned at the end of data, throws.
    /// </summary>
    public bool ReadNullFlag()
    {
        int flag = ReadByte();
        if (flag == 0)
        {
            return true;
        }
        if (flag == 1)
        {
            return false;
        }
        throw new Exception(MessageLookup.DecodeString(1471081374));
    }
    /// <summary>
    /// Writes only the one-byte marker, 0 for null and 1 otherwise; the value itself is left for
    /// the caller to write after it, as WritePackage does.
    /// </summary>
    public BinaryBufferStream WriteNullable<T>(T value) where T : class
    {
        if (value == null)
        {
            WriteNullMarker();
        }
        else
        {
            WriteNotNullMarker();
        }
        return this;
    }
    public BinaryBufferStream WriteNotNullMarker()
    {
        WriteByte(1);
        return this;
    }
    public BinaryBufferStream WriteNullMarker()
    {
        WriteByte(0);
        return this;
    }
    /// <summary>
    /// Reads the marker first; for a present value it creates a new TPackage and lets it read its
    /// own fields from the current position, so the layout must match what its WriteTo produced.
    /// </summary>
    public TPackage ReadPackage<TPackage>() where TPackage : class, IPackage, new()
    {
        if (ReadNullFlag())
        {
            return null;
        }
        TPackage package = new TPackage();
        package.ReadFrom(this);
        return package;
    }
    /// <summary>
    /// The marker goes first and WriteTo runs only for a non-null package, so a null package takes
    /// exactly one byte.
    /// </summary>
    public BinaryBufferStream WritePackage<TPackage>(TPackage package) where TPackage : class, IPackage
    {
        WriteNullable(package);
        package?.WriteTo(this);
        return this;
    }
    /// <summary>
    /// Reads 8 bytes in the default order and restores the value with DateTime.FromBinary, which
    /// pairs with ToBinary in WriteDateTime and so keeps the DateTimeKind.
    /// </summary>
    public DateTime ReadDateTime()
    {
        long binary = EndianCodec.GetDefault().ToInt64(GetBuffer(), PositionAsInt());
        SetPosition(PositionAsInt() + 8);
        return DateTime.FromBinary(binary);
    }
    public BinaryBufferStream WriteDateTime(DateTime value)
    {
        WriteBytes(EndianCodec.GetDefault().GetBytes(value.ToBinary()));
        return this;
    }
    /// <summary>
    /// Reads 8 bytes in the default order as a tick count; a value written as 90 seconds comes back
    /// as 900000000 ticks, which is the same 90 seconds.
    /// </summary>
    public TimeSpan ReadTimeSpan()
    {
        long ticks = EndianCodec.GetDefault().ToInt64(GetBuffer(), PositionAsInt());
        SetPosition(PositionAsInt() + 8);
        return TimeSpan.FromTicks(ticks);
    }
    public BinaryBufferStream WriteTimeSpan(TimeSpan value)
    {
        WriteBytes(EndianCodec.GetDefault().GetBytes(value.Ticks));
        return this;
    }
    /// <summary>
    /// Writes an Int32 length in the default order and then the serialized bytes; null writes
    /// length 0 and no data, which ReadObject turns into default(T).
    /// </summary>
    public BinaryBufferStream WriteObject(object value, SerializationFormat format)
    {
        if (value == null)
        {
            WriteInt32(0, null);
            return this;
        }
        byte[] data = null;
        switch (format)
        {
            case SerializationFormat.Binary:
                data = ObjectSerializer.SerializeBinary(value);
                break;
            case SerializationFormat.Xml:
                data = ObjectSerializer.SerializeXml(value);
                break;
            case SerializationFormat.Json:
                // JSON is kept as UTF-8 text, which ReadObject decodes with GetStringRange before
                // parsing it.
                data = Encoding.UTF8.GetBytes(ObjectSerializer.ToJson(value));
                break;
            case SerializationFormat.Custom:
                data = ObjectSerializer.SerializeCustom(value);
                break;
            // Any format not listed throws, so nothing is written when the format is unknown.
            default:
                throw new Exception(MessageLookup.DecodeString(1471081435));
        }
        WriteInt32(data.Length, null);
        WriteBytes(data);
        return this;
    }
    /// <summary>
    /// Reads what WriteObject wrote: the Int32 length in the default order, then that many bytes
    /// in the given format. Length 0 gives default(T).
    /// </summary>
    public T ReadObject<T>(SerializationFormat format)
    {
        // A serialized value whose bytes come to zero length also reads back as default(T), the
        // same as null.
        int count = ReadInt32(null);
        if (count == 0)
        {
            return default(T);
        }
        T value;
        switch (format)
        {
            case SerializationFormat.Binary:
                value = ObjectSerializer.DeserializeBinary<T>(GetBuffer(), PositionAsInt(), count);
                break;
            case SerializationFormat.Xml:
                value = ObjectSerializer.DeserializeXml<T>(GetBuffer(), PositionAsInt(), count);
                break;
            case SerializationFormat.Json:
                value = ObjectSerializer.FromJson<T>(GetStringRange(PositionAsInt(), count));
                break;
            case SerializationFormat.Custom:
                value = ObjectSerializer.DeserializeCustom<T>(GetBuffer(), PositionAsInt(), count);
                break;
            default:
                throw new Exception(MessageLookup.DecodeString(1471081435));
        }
        // Position moves past the data only after the deserializer returns, so a failed
        // deserialize leaves position at the start of the data.
        SetPosition(PositionAsInt() + count);
        return value;
    }

    #region Async-methods.

    /// <summary>
    /// Each Async method runs its synchronous counterpart on the thread pool through Task.Run. None
    /// of these methods takes a lock, and all of them share one position, length and storage, so
    /// callers have to await one call before starting the next.
    /// </summary>
    public System.Threading.Tasks.Task ReleaseAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { ReleaseAsync_Private(); });
    }
    public System.Threading.Tasks.Task ClearAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { ClearAsync_Private(); });
    }
    public System.Threading.Tasks.Task<int> ReadByteAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadByteAsync_Private(); });
    }
    public System.Threading.Tasks.Task ResetAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { ResetAsync_Private(); });
    }
    public System.Threading.Tasks.Task<long> SeekAsync(long offset, System.IO.SeekOrigin origin)
    {
        return System.Threading.Tasks.Task.Run(delegate { return Seek(offset, origin); });
    }
    /// <summary>
    /// Moves through MoveTo, which sets Position, so the same lack of range checks applies.
    /// </summary>
    public System.Threading.Tasks.Task<BinaryBufferStream> SetPositionAsync(int target)
    {
        return System.Threading.Tasks.Task.Run(delegate { return MoveTo(target); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> MoveToEndAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return MoveToEndAsync_Private(); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> MoveToStartAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return MoveToStartAsync_Private(); });
    }
    public System.Threading.Tasks.Task ResizeAsync(int size, bool keepData)
    {
        return System.Threading.Tasks.Task.Run(delegate { Resize(size, keepData); });
    }
    /// <summary>
    /// Passing false disposes the stream on the pool thread, as SetLeaveOpen does.
    /// </summary>
    public System.Threading.Tasks.Task SetLeaveOpenAsync(bool value)
    {
        return System.Threading.Tasks.Task.Run(delegate { SetLeaveOpen(value); });
    }
    public System.Threading.Tasks.Task SetLengthAsync(long value)
    {
        return System.Threading.Tasks.Task.Run(delegate { SetLength(value); });
    }
    public System.Threading.Tasks.Task<string> ToStringAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return ToStringAsync_Private(); });
    }
    public System.Threading.Tasks.Task<string> GetStringRangeAsync(int start, int count)
    {
        return System.Threading.Tasks.Task.Run(delegate { return GetStringRange(start, count); });
    }
    public System.Threading.Tasks.Task<string> GetStringFromAsync(int start)
    {
        return System.Threading.Tasks.Task.Run(delegate { return GetStringFrom(start); });
    }
    public System.Threading.Tasks.Task ReleaseToPoolAsync(BufferPool pool)
    {
        return System.Threading.Tasks.Task.Run(delegate { ReleaseToPool(pool); });
    }
    public System.Threading.Tasks.Task<int> ReadInt32Async(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadInt32(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteInt32Async(int value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteInt32(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<short> ReadInt16Async(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadInt16(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteInt16Async(short value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteInt16(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<long> ReadInt64Async(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadInt64(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteInt64Async(long value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteInt64(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<bool> ReadBooleanAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadBooleanAsync_Private(); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteBooleanAsync(bool value)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteBoolean(value); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteByteAsync(byte value)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteByte(value); });
    }
    public System.Threading.Tasks.Task<string> ReadStringAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadStringAsync_Private(); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteStringAsync(string text)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteString(text); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteStringEncodedAsync(string text, Encoding encoding)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteStringEncoded(text, encoding); });
    }
    public System.Threading.Tasks.Task<char> ReadCharAsync(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadChar(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteCharAsync(char value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteChar(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<double> ReadDoubleAsync(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadDouble(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteDoubleAsync(double value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteDouble(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<float> ReadSingleAsync(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadSingle(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteSingleAsync(float value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteSingle(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<ushort> ReadUInt16Async(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadUInt16(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteUInt16Async(ushort value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteUInt16(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<uint> ReadUInt32Async(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadUInt32(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteUInt32Async(uint value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteUInt32(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<ulong> ReadUInt64Async(bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadUInt64(bigEndian); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteUInt64Async(ulong value, bool? bigEndian)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteUInt64(value, bigEndian); });
    }
    public System.Threading.Tasks.Task<bool> ReadNullFlagAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadNullFlagAsync_Private(); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteNullableAsync<T>(T value) where T : class
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteNullable(value); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteNotNullMarkerAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteNotNullMarkerAsync_Private(); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteNullMarkerAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteNullMarkerAsync_Private(); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WritePackageAsync<TPackage>(TPackage package) where TPackage : class, IPackage
    {
        return System.Threading.Tasks.Task.Run(delegate { return WritePackage(package); });
    }
    public System.Threading.Tasks.Task<DateTime> ReadDateTimeAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadDateTimeAsync_Private(); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteDateTimeAsync(DateTime value)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteDateTime(value); });
    }
    public System.Threading.Tasks.Task<TimeSpan> ReadTimeSpanAsync()
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadTimeSpanAsync_Private(); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteTimeSpanAsync(TimeSpan value)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteTimeSpan(value); });
    }
    /// <summary>
    /// Runs ReadObject on a pool thread; the stream's position moves only once the task completes.
    /// </summary>
    public System.Threading.Tasks.Task<T> ReadObjectAsync<T>(SerializationFormat format)
    {
        return System.Threading.Tasks.Task.Run(delegate { return ReadObjectAsync_Private<T>(format); });
    }
    public System.Threading.Tasks.Task<BinaryBufferStream> WriteObjectAsync(object value, SerializationFormat format)
    {
        return System.Threading.Tasks.Task.Run(delegate { return WriteObject(value, format); });
    }

    #endregion

    #region Async-private-methods.

    /// <summary>
    /// Private forwarders that the Async methods pass to Task.Run; each calls the synchronous
    /// method of the same meaning and adds nothing.
    /// </summary>
    void ReleaseAsync_Private()
    {
        this.ReleaseReference();
    }
    void ClearAsync_Private()
    {
        this.ClearBuffer();
    }
    int ReadByteAsync_Private()
    {
        return this.ReadByte();
    }
    void ResetAsync_Private()
    {
        this.ResetStream();
    }
    BinaryBufferStream MoveToEndAsync_Private()
    {
        return this.MoveToEnd();
    }
    BinaryBufferStream MoveToStartAsync_Private()
    {
        return this.MoveToStart();
    }
    string ToStringAsync_Private()
    {
        return this.ToString();
    }
    bool ReadBooleanAsync_Private()
    {
        return this.ReadBoolean();
    }
    string ReadStringAsync_Private()
    {
        return this.ReadString();
    }
    bool ReadNullFlagAsync_Private()
    {
        return this.ReadNullFlag();
    }
    BinaryBufferStream WriteNotNullMarkerAsync_Private()
    {
        return this.WriteNotNullMarker();
    }
    BinaryBufferStream WriteNullMarkerAsync_Private()
    {
        return this.WriteNullMarker();
    }
    DateTime ReadDateTimeAsync_Private()
    {
        return this.ReadDateTime();
    }
    TimeSpan ReadTimeSpanAsync_Private()
    {
        return this.ReadTimeSpan();
    }
    T ReadObjectAsync_Private<T>(SerializationFormat format)
    {
        return this.ReadObject<T>(format);
    }

    #endregion
}
