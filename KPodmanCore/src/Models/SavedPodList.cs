using System.Globalization;

namespace KPodman.Core.Models;

/// <summary>
/// A named pod list kept in the preferences. Both times are UTC ISO-8601 text.
/// </summary>
public sealed record SavedPodList(
    string Id,
    string Name,
    IReadOnlyList<string> Entries,
    string CreatedAt,
    string UpdatedAt)
{
    /// <summary>
    /// A new list with a fresh id, the trimmed name and a copy of the entries, created and updated now.
    /// </summary>
    public static SavedPodList Create(string name, IEnumerable<string> entries)
    {
        string now = Now();
        return new SavedPodList(Guid.NewGuid().ToString(), (name ?? string.Empty).Trim(), entries.ToArray(), now, now);
    }

    public SavedPodList WithName(string name) => this with { Name = (name ?? string.Empty).Trim(), UpdatedAt = Now() };

    public SavedPodList WithEntries(IEnumerable<string> entries) => this with { Entries = entries.ToArray(), UpdatedAt = Now() };

    /// <summary>
    /// List boxes show items by ToString, so a saved list shows its name.
    /// </summary>
    public override string ToString() => Name;

    private static string Now() => DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
}
