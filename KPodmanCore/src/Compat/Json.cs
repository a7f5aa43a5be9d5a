using System.Text.Encodings.Web;
using System.Text.Json;

namespace KPodman.Core.Compat;

/// <summary>
/// Reads JSON into plain dictionaries and lists (parsing is System.Text.Json's) and writes the
/// string literals and string arrays that hand-built JSON needs.
/// </summary>
public static class Json
{
    /// <summary>
    /// Values are string, bool, long or double, null, List&lt;object&gt; or a nested dictionary.
    /// Text that is JSON but no object gives null; malformed text throws ArgumentException.
    /// </summary>
    public static Dictionary<string, object>? ParseObject(string text)
    {
        JsonDocument document;
        try
        {
            document = JsonDocument.Parse(text ?? string.Empty);
        }
        catch (JsonException ex)
        {
            throw new ArgumentException("Malformed JSON: " + ex.Message, nameof(text), ex);
        }
        using (document)
        {
            return ToValue(document.RootElement) as Dictionary<string, object>;
        }
    }

    public static string? GetString(Dictionary<string, object> map, string key) =>
        map.TryGetValue(key, out object? value) ? value as string : null;

    /// <summary>
    /// Null unless the value is a whole number that fits an int.
    /// </summary>
    public static int? GetInt(Dictionary<string, object> map, string key) =>
        map.TryGetValue(key, out object? value) && value is long number && number >= int.MinValue && number <= int.MaxValue
            ? (int)number
            : null;

    public static bool? GetBool(Dictionary<string, object> map, string key) =>
        map.TryGetValue(key, out object? value) && value is bool flag ? flag : null;

    /// <summary>
    /// The string items of an array (other items are skipped), or null when the value is no array.
    /// </summary>
    public static List<string>? GetStringList(Dictionary<string, object> map, string key) =>
        map.TryGetValue(key, out object? value) && value is List<object> items ? items.OfType<string>().ToList() : null;

    public static List<Dictionary<string, object>>? GetObjectList(Dictionary<string, object> map, string key) =>
        map.TryGetValue(key, out object? value) && value is List<object> items
            ? items.OfType<Dictionary<string, object>>().ToList()
            : null;

    /// <summary>
    /// A JSON string literal: quotes, backslashes and control characters are escaped, other text
    /// is kept as it is.
    /// </summary>
    public static string Quote(string text) =>
        "\"" + JsonEncodedText.Encode(text ?? string.Empty, JavaScriptEncoder.UnsafeRelaxedJsonEscaping) + "\"";

    /// <summary>
    /// A one-line JSON array of string literals, e.g. ["a", "b"].
    /// </summary>
    public static string StringArray(IEnumerable<string> items) => "[" + string.Join(", ", items.Select(Quote)) + "]";

    private static object? ToValue(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                var map = new Dictionary<string, object>();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    map[property.Name] = ToValue(property.Value)!;
                }
                return map;
            case JsonValueKind.Array:
                return element.EnumerateArray().Select(ToValue).ToList();
            case JsonValueKind.String:
                return element.GetString();
            case JsonValueKind.Number:
                return element.TryGetInt64(out long number) ? (object)number : element.GetDouble();
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
        }
    }
}
