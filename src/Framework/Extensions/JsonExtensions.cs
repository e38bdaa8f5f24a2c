using System.Text.Json;

namespace GALREVAN.Framework.Extensions;

public static class JsonExtensions
{
    /// <summary>
    /// Parses JSON text into plain values: objects become dictionaries, arrays lists, and
    /// numbers, strings and booleans their .NET values. Null or empty text gives null.
    /// </summary>
    public static object ParseJson(this string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }

        using var document = JsonDocument.Parse(json);
        return ToPlain(document.RootElement);
    }

    private static object ToPlain(JsonElement element) => element.ValueKind switch
    {
        JsonValueKind.Object => element.EnumerateObject().ToDictionary(p => p.Name, p => ToPlain(p.Value)),
        JsonValueKind.Array => element.EnumerateArray().Select(ToPlain).ToList(),
        JsonValueKind.String => element.GetString(),
        JsonValueKind.Number => element.TryGetInt64(out var number) ? number : (object)element.GetDouble(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null
    };
}
