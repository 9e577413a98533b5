/*
 * Shows or removes a loading mask over a window's content, with one mask id per window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalveLix.Common;

namespace ZalveLix.WindowViews
{
    /// <summary>
    /// A "加载中" mask over a window while work runs.
    /// </summary>
    public static class VLoding
    {
        public static void Loading(Window owner, bool show)
        {
            // The id comes from the owner's hash code, so closing finds the mask only when given
            // the same window that showed it.
            var id = $"loading{owner.GetHashCode()}";
            if (show)
                VMaskLayer.Show(id, (UIElement)owner.Content, new TextBlock { Text = "加载中…", Foreground = Brushes.White, FontSize = 16 });
            else
                VMaskLayer.Close(id);
        }
    }
}
