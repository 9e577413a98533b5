using System.Collections.Concurrent;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Serilog;

namespace ZalveLix.Foundation
{
    /// <summary>
    /// Downloads images over HTTP and keeps the latest one per address, shown when a later
    /// download fails.
    /// </summary>
    public static class HttpImage
    {
        private static readonly ConcurrentDictionary<string, ImageSource> cache = new();

        public static async Task<ImageSource?> LoadAsync(string url)
        {
            try
            {
                var bytes = await Http.Client.GetByteArrayAsync(url);
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = new MemoryStream(bytes);
                image.EndInit();
                image.Freeze();
                cache[url] = image;
                return image;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "HttpImage {0}", url);
                return cache.TryGetValue(url, out var image) ? image : null;
            }
        }

        /// <summary>
        /// Drops every kept image.
        /// </summary>
        public static void ClearCache() => cache.Clear();
    }
}
