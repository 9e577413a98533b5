/*
 * Turns JSON text into typed values and back with one shared options object, and reads single
 * values out of JSON by a dotted path. Json<T> and As<T> answer default rather than throwing for
 * blank or malformed text. As<T> checks the text with IsValidJson, parses it through
 * V.ParseElement and passes the path segments to At<T>, which walks object properties one name at
 * a time.
 */
using System.Text.Encodings.Web;
using System.Text.Json;

namespace ZalveLix
{
    /// <summary>
    /// JSON helpers on System.Text.Json: field names are written as declared and read without
    /// regard to case.
    /// </summary>
    public static class JsonExtends
    {
        /// <summary>
        /// AllowReadingFromString lets a numeric property accept a quoted number such as "42". The
        /// relaxed encoder writes non-ASCII and HTML-sensitive characters unescaped.
        /// </summary>
        public static readonly JsonSerializerOptions Options = new()
        {
            PropertyNameCaseInsensitive = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
        };

        public static T? Json<T>(this string? json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            try
            {
                return JsonSerializer.Deserialize<T>(json, Options);
            }
            catch (JsonException)
            {
                return default;
            }
        }

        /// <summary>
        /// Serializes by the runtime type, so a value passed as object or as a base type still
        /// writes every property of its actual class.
        /// </summary>
        public static string Json(this object o) => JsonSerializer.Serialize(o, o.GetType(), Options);

        /// <summary>
        /// Reads the value at a dotted path from the root of a JSON text.
        /// </summary>
        public static T? As<T>(this string json, string dottedPath)
        {
            if (!json.IsValidJson()) return default;
            return At<T>(V.ParseElement(json), dottedPath.Split('.'));
        }

        public static bool IsValidJson(this string s)
        {
            try
            {
                using var _ = JsonDocument.Parse(s);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        internal static T? At<T>(JsonElement node, IEnumerable<string> path)
        {
            foreach (var name in path)
            {
                // Stops with default as soon as a step lands on a non-object or the name is
                // absent. TryGetProperty matches names case-sensitively, unlike deserialization
                // with these options.
                if (node.ValueKind != JsonValueKind.Object || !node.TryGetProperty(name, out node))
                    return default;
            }
            // A missing or null value gives default before deserialization is tried.
            if (node.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null) return default;
            // When a string is asked for a number, object or array, it gets the raw JSON text. For
            // example, {"a":1} at path a yields "1" rather than a failed deserialization.
            if (typeof(T) == typeof(string) && node.ValueKind != JsonValueKind.String)
                return (T)(object)node.GetRawText();
            try
            {
                return node.Deserialize<T>(Options);
            }
            catch (JsonException)
            {
                return default;
            }
        }
    }
}
