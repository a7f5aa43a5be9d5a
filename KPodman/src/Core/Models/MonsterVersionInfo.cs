/*
 * Turns a MonsterTruck.exe ProductVersion string into a build label and a suggested pod limit.
 * FromProductVersion parses the text with the nested VersionNumber, checks for major version 1
 * first, then compares against three fixed reference versions in ascending order, so the first
 * matching band decides the result. VersionNumber compares part by part and treats missing
 * trailing parts as zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace KPodman.Core.Models;

/// <summary>
/// Maps MonsterTruck.exe ProductVersion to known build labels and legacy-limit hints.
/// </summary>
public sealed record MonsterVersionInfo(
    string ProductVersion,
    string Label,
    int SuggestedPodLimit)
{
    /// <summary>
    /// The null-forgiving operator is needed because Parse returns a nullable result; these
    /// literals are all plain integers, so each one parses.
    /// </summary>
    private static readonly VersionNumber Mtm2Retail = VersionNumber.Parse("2.0.41.0")!;
    private static readonly VersionNumber Mtm2Patched = VersionNumber.Parse("2.0.42.0")!;
    private static readonly VersionNumber CommunityPatch3 = VersionNumber.Parse("2.0.50.1")!;

    public static MonsterVersionInfo? FromProductVersion(string? productVersion)
    {
        // Null, blank, or any non-integer part such as "2.0.beta" makes Parse return null, so no
        // version info is produced.
        var version = VersionNumber.Parse(productVersion);
        if (version is null)
            return null;

        if (version.Major == 1)
            return new MonsterVersionInfo(productVersion!, "MTM1", SuggestedPodLimit: 15);

        var relativeToRetail = version.CompareTo(Mtm2Retail);
        if (relativeToRetail < 0)
            return new MonsterVersionInfo(productVersion!, "MTM2 beta", SuggestedPodLimit: 30);

        if (relativeToRetail == 0)
            return new MonsterVersionInfo(productVersion!, "MTM2 retail/trial", SuggestedPodLimit: 30);

        if (version.CompareTo(Mtm2Patched) == 0)
            return new MonsterVersionInfo(productVersion!, "MTM2 patched", SuggestedPodLimit: 99);

        if (version.CompareTo(CommunityPatch3) >= 0)
            return new MonsterVersionInfo(productVersion!, "Community patch 3", SuggestedPodLimit: 499);

        return new MonsterVersionInfo(productVersion!, "Community patch", SuggestedPodLimit: 199);
    }

    public string DisplayLabel => $"{Label} version {ProductVersion}";

    private sealed class VersionNumber : IComparable<VersionNumber>
    {
        private readonly IReadOnlyList<int> _parts;

        public VersionNumber(IReadOnlyList<int> parts)
        {
            _parts = parts;
        }

        public static VersionNumber? Parse(string? text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            var values = new List<int>();
            foreach (var part in text.Trim().Split('.'))
            {
                // An empty part, as in "2..0", fails TryParse, and so does whitespace inside a
                // part, because only a sign is allowed; either case rejects the whole string.
                if (!int.TryParse(part, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number))
                    return null;
                values.Add(number);
            }

            return values.Count == 0 ? null : new VersionNumber(values);
        }

        public int Major => _parts.Count == 0 ? 0 : _parts[0];

        /// <summary>
        /// A null argument sorts below any parsed version.
        /// </summary>
        public int CompareTo(VersionNumber? other)
        {
            if (other is null)
                return 1;

            var count = Math.Max(_parts.Count, other._parts.Count);
            for (var i = 0; i < count; i++)
            {
                var left = i < _parts.Count ? _parts[i] : 0;
                var right = i < other._parts.Count ? other._parts[i] : 0;
                var result = left.CompareTo(right);
                if (result != 0)
                    return result;
            }

            return 0;
        }
    }
}
