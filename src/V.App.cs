using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalveLix.Enums;
using ZalveLix.Models;
using ZalveLix.Utils;

namespace ZalveLix
{
    /// <summary>
    /// Program-wide state of the running app: the main window, the signed-in user and local data.
    /// </summary>
    public static partial class V
    {
        public static MainWindow MainWindow { get; set; } = null!;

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
