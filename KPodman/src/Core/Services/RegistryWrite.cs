/*
 * Positional record bundling a title and key path with a read-only list of values.
 */
using System.Collections.Generic;

namespace KPodman.Core.Services
{
    public sealed record RegistryWrite(string Title, string KeyPath, IReadOnlyList<RegistryValue> Values);
}
