/*
 * Holds track and truck names read from a pod's header, plus track and truck resource titles.
 * Every list property swaps a null argument for an empty array, so callers can read Count without
 * checking for null. The shared Empty instance and the two-list constructor both leave the
 * resource titles empty.
 */
using System;
using System.Collections.Generic;

namespace KPodman.Core.Models;

/// <summary>
/// Values from pod header.txt ("tracks" and "trucks" sections) — not the mod archive filename.
/// </summary>
public sealed record PodMetadata(
    IReadOnlyList<string> Tracks,
    IReadOnlyList<string> Trucks,
    IReadOnlyList<string> TrackResourceTitles,
    IReadOnlyList<string> TruckResourceTitles)
{
    public static readonly PodMetadata Empty = new(
        Array.Empty<string>(),
        Array.Empty<string>(),
        Array.Empty<string>(),
        Array.Empty<string>());

    /// <summary>
    /// Used when only names are known; the title lists become empty arrays rather than null.
    /// </summary>
    public PodMetadata(IReadOnlyList<string> tracks, IReadOnlyList<string> trucks)
        : this(tracks, trucks, Array.Empty<string>(), Array.Empty<string>())
    {
    }

    public IReadOnlyList<string> Tracks { get; init; } = Tracks ?? Array.Empty<string>();

    public IReadOnlyList<string> Trucks { get; init; } = Trucks ?? Array.Empty<string>();

    public IReadOnlyList<string> TrackResourceTitles { get; init; } = TrackResourceTitles ?? Array.Empty<string>();

    public IReadOnlyList<string> TruckResourceTitles { get; init; } = TruckResourceTitles ?? Array.Empty<string>();

    /// <summary>
    /// True only when all four lists are empty, so a pod that has resource titles but no track or
    /// truck names is not empty.
    /// </summary>
    public bool IsEmpty =>
        Tracks.Count == 0 && Trucks.Count == 0 && TrackResourceTitles.Count == 0 && TruckResourceTitles.Count == 0;

    /// <summary>Track titles followed by truck titles.</summary>
    public IReadOnlyList<string> ResourceTitles => [.. TrackResourceTitles, .. TruckResourceTitles];
}
