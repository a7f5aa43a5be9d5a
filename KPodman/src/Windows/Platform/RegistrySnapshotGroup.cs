using System.Collections.Generic;
using KPodman.Core.Services;

namespace KPodman.Windows.Platform;

/// <summary>
/// A labelled group of registry values read from one key path.
/// </summary>
public sealed record RegistrySnapshotGroup(
    string Title,
    string KeyPath,
    IReadOnlyList<RegistryValue> Values);
