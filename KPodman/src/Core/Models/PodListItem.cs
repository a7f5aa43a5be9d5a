namespace KPodman.Core.Models;

/// <summary>One row in the pod browser / schedule (disk path + display string).</summary>
public sealed record PodListItem(string MountPath, string DisplayLabel)
{
    public string MountPath { get; init; } = MountPath?.Trim() ?? string.Empty;

    /// <summary>
    /// A blank label falls back to the trimmed mount path, e.g. ("a.pod ", " ") gives label
    /// "a.pod".
    /// </summary>
    public string DisplayLabel { get; init; } =
        string.IsNullOrWhiteSpace(DisplayLabel) ? MountPath?.Trim() ?? string.Empty : DisplayLabel.Trim();

    public static PodListItem Plain(string mountPath) => new(mountPath, mountPath);
    /// <summary>
    /// Lets list controls display the label.
    /// </summary>
    public override string ToString() => DisplayLabel;
}
