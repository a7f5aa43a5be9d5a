using System.Collections.Generic;

namespace KPodman.Core.Models;

/// <summary>
/// A single named font entry in the [Fonts] section.
/// </summary>
/// <param name="Suffix">The font key stem (e.g. "SmallLCD").</param>
/// <param name="Label">Human-readable description of what UI area this font controls.</param>
/// <param name="Enabled">Whether this entry is written when the file is saved.</param>
/// <param name="FontName">Comma-separated list of font family names (English, Japanese, other).</param>
/// <param name="FontSize">Comma-separated list of sizes matching the font list entries.</param>
public sealed record FontSetting(
    string Suffix,
    string Label,
    bool Enabled,
    string FontName,
    string FontSize)
{
    /// <summary>
    /// Blank or whitespace falls back to three Arial names, otherwise the value is trimmed. This
    /// runs only at construction; a with expression assigns the value unchanged.
    /// </summary>
    public string FontName { get; init; } =
        string.IsNullOrWhiteSpace(FontName) ? "Arial,Arial,Arial" : FontName.Trim();

    /// <summary>
    /// Blank falls back to the Small defaults "-9,-9,-10"; other values are trimmed.
    /// </summary>
    public string FontSize { get; init; } =
        string.IsNullOrWhiteSpace(FontSize) ? "-9,-9,-10" : FontSize.Trim();
}

/// <summary>
/// Typed representation of the [Settings] and [Fonts] sections in a pod's Monster.ini file.
/// </summary>
public sealed record MonsterIniSettings(
    bool UseGlobalFonts,
    IReadOnlyList<FontSetting> Fonts,
    string LocalizationFile,
    bool ExtraHorn,
    bool NumericLatency,
    bool HiddenTrack)
{
    /// <summary>
    /// Only a list of exactly four entries is kept, copied into a new list; null, three or five
    /// entries all give the four defaults and drop what was passed. Assignments through with or an
    /// initializer, as in WithFonts, skip this check and store the list as given.
    /// </summary>
    public IReadOnlyList<FontSetting> Fonts { get; init; } =
        Fonts is { Count: 4 } ? [.. Fonts] : DefaultFonts();

    /// <summary>
    /// Blank falls back to the first stock file, UI\\MTM2.loc; other paths are trimmed but not
    /// checked against the stock list.
    /// </summary>
    public string LocalizationFile { get; init; } =
        string.IsNullOrWhiteSpace(LocalizationFile) ? StockLocalizationFiles[0] : LocalizationFile.Trim();

    /// <summary>Returns a new record with only <see cref="UseGlobalFonts"/> changed.</summary>
    public MonsterIniSettings WithUseGlobalFonts(bool value) => this with { UseGlobalFonts = value };

    /// <summary>
    /// The four font entries present in every stock Monster.ini that accept the same
    /// three-part comma-separated format (English, Japanese, Other):
    ///   SmallLCD_Font=Arial,Arial,Arial
    ///   Small_Font=Arial,Arial,Arial
    ///   Medium_Font=Arial,Arial,Arial
    ///   Large_Font=Arial,Arial,Arial
    /// </summary>
    public static IReadOnlyList<FontSetting> DefaultFonts() =>
    [
        new FontSetting("SmallLCD", "Lap times / HUD timer",    Enabled: true,  "Arial,Arial,Arial", "-9,-9,-10"),
        new FontSetting("Small",    "Speedometer",              Enabled: true,  "Arial,Arial,Arial", "-9,-9,-10"),
        new FontSetting("Medium",   "Loading screens",          Enabled: true,  "Arial,Arial,Arial", "-10,-10,-12"),
        new FontSetting("Large",    "Mobile messages",          Enabled: true,  "Arial,Arial,Arial", "-10,-10,-14"),
    ];

    /// <summary>
    /// Stock localization files shipped by base MTM2.
    /// </summary>
    public static readonly IReadOnlyList<string> StockLocalizationFiles = new[]
    {
        "UI\\MTM2.loc",
        "UI\\MTM2-FUN.loc",
        "UI\\MTM2-PIG.loc",
    };

    /// <summary>
    /// Sensible defaults for a fresh pod: global fonts on, horn enabled, all customisations off.
    /// </summary>
    public static MonsterIniSettings Defaults() => new(
        UseGlobalFonts:    true,
        Fonts:             DefaultFonts(),
        LocalizationFile:  StockLocalizationFiles[0],
        ExtraHorn:         true,
        NumericLatency:    false,
        HiddenTrack:       false
    );

    /// <summary>Returns a new record with the supplied font list replacing the current one.</summary>
    public MonsterIniSettings WithFonts(IReadOnlyList<FontSetting> newFonts) =>
        this with { Fonts = newFonts };
}
