using System.Runtime.InteropServices;

/// <summary>
/// One DualKeyCache entry, stored under both of its keys.
/// </summary>
[ComVisible(true)]
public sealed class DualKeyEntry<T0, T1, T2>
{
    private readonly T0 key0;

    private readonly T1 key1;

    private readonly T2 value;

    public DualKeyEntry(T0 key0, T1 key1, T2 value)
    {
        this.key0 = key0;
        this.key1 = key1;
        this.value = value;
    }

    public T0 GetPrimaryKey()
    {
        return key0;
    }

    public T1 GetSecondaryKey()
    {
        return key1;
    }

    public T2 GetValue()
    {
        return value;
    }
}
