/*
 * Converts numbers, chars and bools to and from byte arrays in a fixed byte order, reversing
 * BitConverter's host-order bytes whenever the codec's order differs from the machine's. Two
 * shared instances exist, one per order, and a process-wide default points at one of them.
 * SetDefaultOrder updates the default order and the default instance together, and the static
 * constructor sets both to little-endian before any static member can be read. Each GetBytes call
 * returns a new array.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[ComVisible(true)]
public sealed class EndianCodec
{
    public static EndianCodec LittleEndian;

    public static EndianCodec BigEndian;
    /// <summary>
    /// Holds the LittleEndian or BigEndian instance that SetDefaultOrder last picked.
    /// </summary>
    private static EndianCodec current;

    private static EndianType defaultOrder;

    private readonly EndianType order;

    static EndianCodec()
    {
        LittleEndian = new EndianCodec(EndianType.Little);
        BigEndian = new EndianCodec(EndianType.Big);
        // Both instances must exist before this runs, because SetDefaultOrder copies their
        // references into current; in the other order GetDefault would return null.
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

    public static void SetDefaultOrder(EndianType value)
    {
        defaultOrder = value;
        // A value outside Little and Big, such as (EndianType)5, is stored in defaultOrder but
        // leaves current on its previous instance, so the two can disagree.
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
        // True when host and codec agree: on a little-endian host LittleEndian gives true and
        // BigEndian false, so only BigEndian reverses bytes there.
        return BitConverter.IsLittleEndian == (order == EndianType.Little);
    }

    public byte[] GetBytes(ushort value)
    {
        // BitConverter yields host order; e.g. BigEndian.GetBytes((ushort)0x0102) on a
        // little-endian host gets 02 01 and reverses it to 01 02.
        byte[] bs = BitConverter.GetBytes(value);
        if (!IsNativeOrder())
        {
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
        // The native path reads the data in place; otherwise two bytes are copied out and
        // reversed, so the caller's array is left untouched. Fewer than two bytes after offset
        // make the call throw.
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
        // Only the eight bytes at offset are copied; anything after them is ignored.
        byte[] temp = new byte[8];
        Array.Copy(data, offset, temp, 0, temp.Length);
        Array.Reverse(temp);
        return BitConverter.ToUInt64(temp, 0);
    }

    /// <summary>
    /// A bool is one byte, so no order applies; ToBoolean reads any nonzero byte as true.
    /// </summary>
    public byte[] GetBytes(bool value)
    {
        return BitConverter.GetBytes(value);
    }

    public bool ToBoolean(byte[] data, int offset)
    {
        return BitConverter.ToBoolean(data, offset);
    }

    /// <summary>
    /// A char is written as its two-byte UTF-16 code unit.
    /// </summary>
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
        // Same pattern with four bytes: big-endian 01 02 03 04 on a little-endian host becomes 04
        // 03 02 01 in temp, which BitConverter reads as 0x01020304.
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

    /// <summary>
    /// Floats and doubles reverse their IEEE 754 bytes the same way as the integers.
    /// </summary>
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
