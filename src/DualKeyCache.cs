/*
 * Stores each value under two keys, with two concurrent dictionaries pointing at one shared entry
 * so the value can be found or removed by either key. Adding succeeds only when both keys are
 * free, and removal by either key also drops the other mapping, keeping the two maps in step.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

[System.Runtime.InteropServices.ComVisible(true)]
public sealed class DualKeyCache<TPrimary, TSecondary, TValue>
{
    readonly ConcurrentDictionary<TPrimary, DualKeyEntry<TPrimary, TSecondary, TValue>> m_PrimaryKeys = new ConcurrentDictionary<TPrimary, DualKeyEntry<TPrimary, TSecondary, TValue>>();
    readonly ConcurrentDictionary<TSecondary, DualKeyEntry<TPrimary, TSecondary, TValue>> m_SecondaryKeys = new ConcurrentDictionary<TSecondary, DualKeyEntry<TPrimary, TSecondary, TValue>>();

    public DualKeyCache()
    {
    }

    /// <summary>
    /// Counts entries through the primary map only.
    /// </summary>
    public int Count()
    {
        return m_PrimaryKeys.Count;
    }

    public void Clear()
    {
        m_PrimaryKeys.Clear();
        m_SecondaryKeys.Clear();
    }

    public bool ContainsSecondaryKey(TSecondary key)
    {
        return m_SecondaryKeys.ContainsKey(key);
    }

    public bool ContainsPrimaryKey(TPrimary key)
    {
        return m_PrimaryKeys.ContainsKey(key);
    }

    /// <summary>
    /// Both keys must be new. If the primary key is taken nothing changes; if only the secondary is
    /// taken, the primary mapping just added is withdrawn, so Add(1, "a", x) followed by Add(2,
    /// "a", y) returns false and leaves key 2 absent.
    /// </summary>
    public bool Add(TPrimary primaryKey, TSecondary secondaryKey, TValue value)
    {
        var entry = new DualKeyEntry<TPrimary, TSecondary, TValue>(primaryKey, secondaryKey, value);

        if (m_PrimaryKeys.TryAdd(primaryKey, entry)) {
            if (m_SecondaryKeys.TryAdd(secondaryKey, entry)) {
                return true;
            }

            // Removing by key and entry together drops the mapping only while it still points at
            // this entry, leaving alone one put there by another thread meanwhile.
            m_PrimaryKeys.TryRemove(new KeyValuePair<TPrimary, DualKeyEntry<TPrimary, TSecondary, TValue>>(primaryKey, entry));
        }

        return false;
    }

    public bool RemoveByPrimary(TPrimary key, out TValue value)
    {
        // Removing by one key also removes the paired key, keeping both maps describing the same
        // entries. The paired key goes only while it still holds this entry, not one added since.
        if (m_PrimaryKeys.TryRemove(key, out var entry)) {
            m_SecondaryKeys.TryRemove(new KeyValuePair<TSecondary, DualKeyEntry<TPrimary, TSecondary, TValue>>(entry.GetSecondaryKey(), entry));
            value = entry.GetValue();
            return true;
        }
        value = default(TValue);
        return false;
    }

    public bool RemoveBySecondary(TSecondary key, out TValue value)
    {
        // Mirrors RemoveByPrimary from the secondary side.
        if (m_SecondaryKeys.TryRemove(key, out var entry)) {
            m_PrimaryKeys.TryRemove(new KeyValuePair<TPrimary, DualKeyEntry<TPrimary, TSecondary, TValue>>(entry.GetPrimaryKey(), entry));
            value = entry.GetValue();
            return true;
        }
        value = default(TValue);
        return false;
    }

    /// <summary>
    /// A miss returns false with value set to default(TValue); lookups read one map only.
    /// </summary>
    public bool TryGetByPrimary(TPrimary key, out TValue value)
    {
        if (m_PrimaryKeys.TryGetValue(key, out var entry)) {
            value = entry.GetValue();
            return true;
        }
        value = default(TValue);
        return false;
    }

    public bool TryGetBySecondary(TSecondary key, out TValue value)
    {
        if (m_SecondaryKeys.TryGetValue(key, out var entry)) {
            value = entry.GetValue();
            return true;
        }
        value = default(TValue);
        return false;
    }
}
