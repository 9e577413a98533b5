/*
 * Sends requests with one shared HttpClient and turns every outcome into reply text or null. The
 * client is built on first use with V.ApiBaseUrl as its base address and a 30-second timeout, so
 * the base URL must be set before any call. All senders funnel into SendAsync, which attaches the
 * given header (null sends none).
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Serilog;

namespace ZalveLix
{
    /// <summary>
    /// Calls to the backend at V.ApiBaseUrl. Each call carries the sign-in header; a failed
    /// call is logged and gives null (or a failed ApiResult for the typed form).
    /// </summary>
    public static class Http
    {
        private static HttpClient? client;

        public static HttpClient Client => client ??= new HttpClient
        {
            BaseAddress = new Uri(V.ApiBaseUrl),
            Timeout = TimeSpan.FromSeconds(30)
        };

        public static async Task<string?> PostAsync(string url, string json, AuthenticationHeaderValue? header)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json, Encoding.UTF8, "application/json")
            };
            return await SendAsync(request, header);
        }

        /// <summary>
        /// When Json&lt;T&gt; gives null, returns a new T with success false and a fixed message,
        /// so callers never get null.
        /// </summary>
        public static async Task<T> PostAsync<T>(string url, string json, AuthenticationHeaderValue? header)
            where T : ApiResult, new()
        {
            return (await PostAsync(url, json, header)).Json<T>() ?? new T { msg = "网络请求失败" };
        }

        public static async Task<string?> GetAsync(string url, AuthenticationHeaderValue? header)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            return await SendAsync(request, header);
        }

        public static async Task<string?> PostFileAsync(string url, string filePath, Dictionary<string, string> fields, AuthenticationHeaderValue? header)
        {
            using var form = new MultipartFormDataContent();
            foreach (var field in fields)
                form.Add(new StringContent(field.Value), field.Key);
            // The file stream belongs to the form, which disposes it with its other parts when the
            // using ends.
            var file = new StreamContent(File.OpenRead(filePath));
            form.Add(file, "file", Path.GetFileName(filePath));
            using var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = form };
            return await SendAsync(request, header);
        }

        private static async Task<string?> SendAsync(HttpRequestMessage request, AuthenticationHeaderValue? header)
        {
            try
            {
                request.Headers.Authorization = header;
                using var response = await Client.SendAsync(request);
                // The body is returned for any status code; only an exception, such as a timeout
                // or network error, gives null, after the address is logged.
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Http {0}", request.RequestUri);
                return null;
            }
        }
    }
}
