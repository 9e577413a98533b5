using System.Net.Http.Headers;
using System.Text.Json;

namespace ZalveLix
{
    /// <summary>
    /// Program-wide state: the backend address and the sign-in, plus JSON path helpers.
    /// </summary>
    public static partial class V
    {
        /// <summary>
        /// Backend address from appsettings.json.
        /// </summary>
        public static string ApiBaseUrl { get; set; } = "http://127.0.0.1:5080";

        public static string WsBaseUrl => "ws" + ApiBaseUrl.TrimEnd('/').Substring(4);

        public static bool IsLogin { get; set; }

        public static string Token { get; set; } = "";

        public static AuthenticationHeaderValue? AuthorizationHeader => IsLogin ? new AuthenticationHeaderValue("Bearer", Token) : null;

        public static JsonElement ParseElement(string json)
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.Clone();
        }

        public static T? As<T>(JsonElement node, string dottedPath) => JsonExtends.At<T>(node, dottedPath.Split('.'));
    }
}
