namespace KPodman.Core.Compat;

/// <summary>
/// String keys to string values, kept in insertion order. Keys match exactly; FindKey looks one
/// up without regard to letter case.
/// </summary>
public sealed class OrderedMap
{
    private readonly List<(string Key, string Value)> _entries = new();

    public OrderedMap()
    {
    }

    public OrderedMap(OrderedMap other)
    {
        _entries.AddRange(other._entries);
    }

    /// <summary>
    /// Setting an existing key replaces its value in place; a new key goes at the end.
    /// </summary>
    public string this[string key]
    {
        get
        {
            int index = IndexOf(key);
            if (index < 0)
            {
                throw new KeyNotFoundException(key);
            }
            return _entries[index].Value;
        }
        set
        {
            int index = IndexOf(key);
            if (index < 0)
            {
                _entries.Add((key, value));
            }
            else
            {
                _entries[index] = (key, value);
            }
        }
    }

    public IReadOnlyList<(string Key, string Value)> Entries => _entries;

    /// <summary>
    /// The stored key equal to <paramref name="key"/> ignoring case, or null.
    /// </summary>
    public string? FindKey(string key)
    {
        foreach ((string stored, _) in _entries)
        {
            if (string.Equals(stored, key, StringComparison.OrdinalIgnoreCase))
            {
                return stored;
            }
        }
        return null;
    }

    public bool Remove(string key)
    {
        int index = IndexOf(key);
        if (index < 0)
        {
            return false;
        }
        _entries.RemoveAt(index);
        return true;
    }

    private int IndexOf(string key) => _entries.FindIndex(entry => string.Equals(entry.Key, key, StringComparison.Ordinal));
}
