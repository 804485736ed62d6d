using System.Collections.Concurrent;
using System.Collections.Generic;

[System.Runtime.InteropServices.ComVisible(true)]
public sealed class DualKeyCache<T0, T1, T2>
{
    readonly ConcurrentDictionary<T0, DualKeyEntry<T0, T1, T2>> m_Keys0 = new ConcurrentDictionary<T0, DualKeyEntry<T0, T1, T2>>();
    readonly ConcurrentDictionary<T1, DualKeyEntry<T0, T1, T2>> m_Keys1 = new ConcurrentDictionary<T1, DualKeyEntry<T0, T1, T2>>();

    public DualKeyCache()
    {
    }

    /// <summary>
    /// Counts primary keys only; during a concurrent Add the two maps can briefly differ.
    /// </summary>
    public int Count()
    {
        return m_Keys0.Count;
    }

    public void Clear()
    {
        m_Keys0.Clear();
        m_Keys1.Clear();
    }

    public bool ContainsSecondaryKey(T1 key)
    {
        return m_Keys1.ContainsKey(key);
    }

    public bool ContainsPrimaryKey(T0 key)
    {
        return m_Keys0.ContainsKey(key);
    }

    /// <summary>
    /// Both keys must be new. If the primary is added but the secondary already exists, the primary
    /// entry is removed again and false is returned, so a failed Add leaves no half entry.
    /// </summary>
    public bool Add(T0 key0, T1 key1, T2 value)
    {
        var raw = new DualKeyEntry<T0, T1, T2>(key0, key1, value);

        if (m_Keys0.TryAdd(key0, raw)) {
            if (m_Keys1.TryAdd(key1, raw)) {
                return true;
            }

            m_Keys0.TryRemove(new KeyValuePair<T0, DualKeyEntry<T0, T1, T2>>(key0, raw));
        }

        return false;
    }

    public bool RemoveByPrimary(T0 key, out T2 value)
    {
        // Removing by one key also removes the paired key, keeping both maps describing the same
        // entries. The paired key goes only while it still holds this entry, not one added since.
        if (m_Keys0.TryRemove(key, out var raw)) {
            m_Keys1.TryRemove(new KeyValuePair<T1, DualKeyEntry<T0, T1, T2>>(raw.GetSecondaryKey(), raw));
            value = raw.GetValue();
            return true;
        }
        value = default(T2);
        return false;
    }

    public bool RemoveBySecondary(T1 key, out T2 value)
    {
        if (m_Keys1.TryRemove(key, out var raw)) {
            m_Keys0.TryRemove(new KeyValuePair<T0, DualKeyEntry<T0, T1, T2>>(raw.GetPrimaryKey(), raw));
            value = raw.GetValue();
            return true;
        }
        value = default(T2);
        return false;
    }

    public bool TryGetByPrimary(T0 key, out T2 value)
    {
        if (m_Keys0.TryGetValue(key, out var raw)) {
            value = raw.GetValue();
            return true;
        }
        value = default(T2);
        return false;
    }

    public bool TryGetBySecondary(T1 key, out T2 value)
    {
        if (m_Keys1.TryGetValue(key, out var raw)) {
            value = raw.GetValue();
            return true;
        }
        value = default(T2);
        return false;
    }
}
