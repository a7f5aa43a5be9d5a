using System.Collections.Generic;

namespace KPodman.Core.SavedLists
{
    /// <summary>Immutable partition of a Pod list into existing vs. missing mount paths.</summary>
    public sealed record ValidationResult(
        IReadOnlyList<string> Existing,
        IReadOnlyList<string> Missing);
}
