/*
 * Holds two keys and a value, each set once by the constructor into a readonly field and only read
 * back by the getters.
 */
using System.Runtime.InteropServices;

/// <summary>
/// One DualKeyCache entry, stored under both of its keys.
/// </summary>
[ComVisible(true)]
public sealed class DualKeyEntry<TPrimary, TSecondary, TValue>
{
    private readonly TPrimary primaryKey;

    private readonly TSecondary secondaryKey;

    private readonly TValue value;

    /// <summary>
    /// Keys and value are stored as given, null included; nothing here checks them.
    /// </summary>
    public DualKeyEntry(TPrimary primaryKey, TSecondary secondaryKey, TValue value)
    {
        this.primaryKey = primaryKey;
        this.secondaryKey = secondaryKey;
        this.value = value;
    }

    public TPrimary GetPrimaryKey()
    {
        return primaryKey;
    }

    public TSecondary GetSecondaryKey()
    {
        return secondaryKey;
    }

    public TValue GetValue()
    {
        return value;
    }
}
