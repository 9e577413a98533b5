using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZalveLix
{
    /// <summary>
    /// The server's answer envelope: {"success":bool,"msg":string,"data":…}, plus any other
    /// top-level fields.
    /// </summary>
    public class ApiResult
    {
        public bool success { get; set; }

        public string? msg { get; set; }

        public JsonElement data { get; set; }

        [JsonExtensionData]
        public Dictionary<string, JsonElement>? Fields { get; set; }

        [JsonIgnore]
        public bool IsSuccess => success;

        /// <summary>
        /// Reads the value at a dotted path from the root of the answer, e.g. "data" or
        /// "dueNumber"; a missing path gives default.
        /// </summary>
        public T? As<T>(string dottedPath)
        {
            var parts = dottedPath.Split('.');
            JsonElement node;
            if (parts[0] == "data")
                node = data;
            else if (Fields == null || !Fields.TryGetValue(parts[0], out node))
                return default;
            return JsonExtends.At<T>(node, parts.Skip(1));
        }
    }

    /// <summary>
    /// An answer whose data has a known type.
    /// </summary>
    public class ApiResult<T> : ApiResult
    {
        public T? As() => As<T>("data");
    }
}
