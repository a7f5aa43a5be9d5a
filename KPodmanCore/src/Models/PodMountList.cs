namespace KPodman.Core.Models;

/// <summary>
/// The ordered entries of a pod.ini mount list. Entries compare through PodPathKey.Normalize, so
/// "Addons\A.pod" and "addons/a.pod" are the same entry.
/// </summary>
public sealed class PodMountList
{
    private readonly List<string> _entries = new();
    private readonly HashSet<string> _keys = new(StringComparer.Ordinal);

    public static PodMountList Empty() => new();

    /// <summary>
    /// Adds each entry in order, as <see cref="Add"/> does.
    /// </summary>
    public static PodMountList Of(IEnumerable<string> entries, int podLimit)
    {
        var list = new PodMountList();
        foreach (string entry in entries)
        {
            list.Add(entry, podLimit);
        }
        return list;
    }

    public int Count => _entries.Count;

    public IReadOnlyList<string> Entries => _entries;

    /// <summary>
    /// Appends the trimmed entry unless it is blank, already present, or the list already holds
    /// <paramref name="podLimit"/> entries; returns whether it was added.
    /// </summary>
    public bool Add(string entry, int podLimit)
    {
        if (string.IsNullOrWhiteSpace(entry) || _entries.Count >= podLimit || !_keys.Add(PodPathKey.Normalize(entry)))
        {
            return false;
        }
        _entries.Add(entry.Trim());
        return true;
    }

    public bool Contains(string entry) => _keys.Contains(PodPathKey.Normalize(entry));
}
