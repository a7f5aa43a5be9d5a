/*
 * Turns a pod.ini into a named saved list, checks which of a list's entries can be found, and
 * writes entries back to the game root's pod.ini. Dedupe is the shared step: ImportPodIni,
 * CombineForMount and Validate all pass entries through it. As a result, every list they return is
 * trimmed, has no blank entries, and keeps only the first entry for each PodPathKey.Normalize key.
 */
using System.Text.RegularExpressions;
using KPodman.Core.Models;
using KPodman.Core.PodIni;
using KPodman.Core.Services;

namespace KPodman.Core.SavedLists;

public sealed record ValidationResult(IReadOnlyList<string> Existing, IReadOnlyList<string> Missing);

public static class SavedPodListService
{
    private const string ImportFallbackName = "Imported pod.ini";
    /// <summary>
    /// The pattern is anchored to the end and ignores case, so "Pack.INI" becomes "Pack" while
    /// "pack.ini.bak" is left unchanged.
    /// </summary>
    private static readonly Regex IniExtension = new(@"\.ini$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public static SavedPodList ImportPodIni(string podIni, string name, int podLimit)
    {
        PodMountList mounts = PodIniReader.Read(podIni, podLimit);
        // The fallback name is the file name without its .ini suffix, e.g. "C:/game/pod.ini" gives
        // "pod". A path ending in a separator has an empty file name and falls back to
        // ImportFallbackName.
        string baseName = Path.GetFileName(podIni);
        string fallback = string.IsNullOrEmpty(baseName) ?
            ImportFallbackName :
            IniExtension.Replace(baseName, string.Empty);
        // A whitespace-only name counts as absent, so the derived fallback is used.
        return SavedPodList.Create(string.IsNullOrWhiteSpace(name) ? fallback : name, Dedupe(mounts.Entries));
    }

    public static IReadOnlyList<string> CombineForMount(SavedPodList? list)
    {
        return list is null ? Array.Empty<string>() : Dedupe(list.Entries);
    }

    public static IReadOnlyList<string> Dedupe(IEnumerable<string>? entries)
    {
        if (entries is null)
        {
            return Array.Empty<string>();
        }

        // Keys are compared ordinally, so two entries are duplicates only when
        // PodPathKey.Normalize maps them to identical strings.
        HashSet<string> keys = new(StringComparer.Ordinal);
        List<string> output = [];
        foreach (string entry in entries)
        {
            if (string.IsNullOrWhiteSpace(entry))
            {
                continue;
            }

            // The first occurrence wins, and the output keeps its trimmed original spelling rather
            // than the normalized key.
            if (keys.Add(PodPathKey.Normalize(entry)))
            {
                output.Add(entry.Trim());
            }
        }

        return output;
    }

    public static ValidationResult Validate(
        string gameRoot,
        IEnumerable<string> entries,
        IReadOnlyList<PodListItem>? knownItems)
    {
        HashSet<string> known = new(StringComparer.Ordinal);
        if (knownItems is not null)
        {
            foreach (PodListItem item in knownItems)
            {
                // Known items count as existing without touching the disk.
                known.Add(PodPathKey.Normalize(item.MountPath));
            }
        }

        List<string> existing = [];
        List<string> missing = [];
        foreach (string entry in Dedupe(entries))
        {
            // The check short-circuits, so File.Exists only runs for entries that are not already
            // known. A relative entry is resolved against gameRoot.
            bool exists = known.Contains(PodPathKey.Normalize(entry)) ||
                File.Exists(PodDiscoveryService.ResolveMountedPath(gameRoot, entry));
            (exists ? existing : missing).Add(entry);
        }

        return new ValidationResult(existing, missing);
    }

    public static void WriteExistingToPodIni(string gameRoot, IReadOnlyList<string> entries, int podLimit)
    {
        // The target is always pod.ini directly under gameRoot. No existence check happens here;
        // entries are passed on as given.
        PodIniWriter.Write(Path.Combine(gameRoot, "pod.ini"), PodMountList.Of(entries, podLimit));
    }
}
