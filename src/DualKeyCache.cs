using System.Collections.Concurrent;
using System.Collections.Generic;

[System.Runtime.InteropServices.ComVisible(true)]
public sealed class DualKeyCache<T0, T1, T2>
{
    readonly ConcurrentDictionary<T0, DualKeyEntry<T0, T1, T2>> m_PrimaryKeys = new ConcurrentDictionary<T0, DualKeyEntry<T0, T1, T2>>();
    readonly ConcurrentDictionary<T1, DualKeyEntry<T0, T1, T2>> m_SecondaryKeys = new ConcurrentDictionary<T1, DualKeyEntry<T0, T1, T2>>();

    public DualKeyCache()
    {
    }

    /// <summary>
    /// Counts primary keys only; during a concurrent Add the two maps can briefly differ.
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

    public bool ContainsSecondaryKey(T1 key)
    {
        return m_SecondaryKeys.ContainsKey(key);
    }

    public bool ContainsPrimaryKey(T0 key)
    {
        return m_PrimaryKeys.ContainsKey(key);
    }

    /// <summary>
    /// Both keys must be new. If the primary is added but the secondary already exists, the primary
    /// entry is removed again and false is returned, so a failed Add leaves no half entry.
    /// </summary>
    public bool Add(T0 key0, T1 key1, T2 value)
    {
        var entry = new DualKeyEntry<T0, T1, T2>(key0, key1, value);

        if (m_PrimaryKeys.TryAdd(key0, entry)) {
            if (m_SecondaryKeys.TryAdd(key1, entry)) {
                return true;
            }

            m_PrimaryKeys.TryRemove(new KeyValuePair<T0, DualKeyEntry<T0, T1, T2>>(key0, entry));
        }

        return false;
    }

    public bool RemoveByPrimary(T0 key, out T2 value)
    {
        // Removing by one key also removes the paired key, keeping both maps describing the same
        // entries. The paired key goes only while it still holds this entry, not one added since.
        if (m_PrimaryKeys.TryRemove(key, out var entry)) {
            m_SecondaryKeys.TryRemove(new KeyValuePair<T1, DualKeyEntry<T0, T1, T2>>(entry.GetSecondaryKey(), entry));
            value = entry.GetValue();
            return true;
        }
        value = default(T2);
        return false;
    }

    public bool RemoveBySecondary(T1 key, out T2 value)
    {
        if (m_SecondaryKeys.TryRemove(key, out var entry)) {
            m_PrimaryKeys.TryRemove(new KeyValuePair<T0, DualKeyEntry<T0, T1, T2>>(entry.GetPrimaryKey(), entry));
            value = entry.GetValue();
            return true;
        }
        value = default(T2);
        return false;
    }

    public bool TryGetByPrimary(T0 key, out T2 value)
    {
        if (m_PrimaryKeys.TryGetValue(key, out var entry)) {
            value = entry.GetValue();
            return true;
        }
        value = default(T2);
        return false;
    }

    public bool TryGetBySecondary(T1 key, out T2 value)
    {
        if (m_SecondaryKeys.TryGetValue(key, out var entry)) {
            value = entry.GetValue();
            return true;
        }
        value = default(T2);
        return false;
    }
}
