using System.Runtime.InteropServices;

/// <summary>
/// One DualKeyCache entry, stored under both of its keys.
/// </summary>
[ComVisible(true)]
public sealed class DualKeyEntry<TPrimary, TSecondary, TValue>
{
    private readonly TPrimary key0;

    private readonly TSecondary key1;

    private readonly TValue value;

    public DualKeyEntry(TPrimary key0, TSecondary key1, TValue value)
    {
        this.key0 = key0;
        this.key1 = key1;
        this.value = value;
    }

    public TPrimary GetPrimaryKey()
    {
        return key0;
    }

    public TSecondary GetSecondaryKey()
    {
        return key1;
    }

    public TValue GetValue()
    {
        return value;
    }
}
