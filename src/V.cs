using System.Collections.Concurrent;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalveLix.Enums;
using ZalveLix.Models;
using ZalveLix.Utils;

namespace ZalveLix
{
    /// <summary>
    /// Program-wide state: settings, the signed-in user and the main window, plus small helpers.
    /// </summary>
    public static partial class V
    {
        /// <summary>
        /// Backend address from appsettings.json.
        /// </summary>
        public static string ApiBaseUrl { get; set; } = "http://127.0.0.1:5080";

        public static string WsBaseUrl => "ws" + ApiBaseUrl.TrimEnd('/').Substring(4);

        public static MainWindow MainWindow { get; set; } = null!;

        public static bool IsLogin { get; set; }

        public static string Token { get; set; } = "";

        public static AuthenticationHeaderValue? AuthorizationHeader => IsLogin ? new AuthenticationHeaderValue("Bearer", Token) : null;

        public static UserInfoModel User { get; set; } = new();

        public static LoginMethod LoginMethod { get; set; }

        /// <summary>
        /// Folder of the user's local files (database, settings, group order, log).
        /// </summary>
        public static string UserDataDir { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZalveLix");

        public static IComparer<string> NaturalSortComparer => VNaturalSortComparer.Instance;

        public static UserOptionsModel UserOptions { get; set; } = new();

        public static DateTime ServerTime { get; set; } = DateTime.Now;

        /// <summary>
        /// Open stream windows by phone id.
        /// </summary>
        public static ConcurrentDictionary<long, Window> OpenedWindows { get; } = new();

        public static JsonElement ParseElement(string json)
        {
            using var doc = JsonDocument.Parse(json);
            return doc.RootElement.Clone();
        }

        public static T? As<T>(JsonElement node, string dottedPath) => JsonExtends.At<T>(node, dottedPath.Split('.'));

        public static T? FindVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                var deeper = FindVisualChild<T>(child);
                if (deeper != null)
                    return deeper;
            }
            return null;
        }

        /// <summary>
        /// True when the scroll viewer is scrolled to its bottom.
        /// </summary>
        public static bool IsBootomScrollView(ScrollViewer sv)
            => sv.ScrollableHeight > 0 && sv.VerticalOffset >= sv.ScrollableHeight - 1;
    }
}
