/*
 * Builds a white, padded box that holds the given inlines above a right-aligned button. It hands
 * the box to VMaskLayer over the window's Content, under an id tied to the owner, and the button's
 * click closes the mask by that same id.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ZalveLix.Common;

namespace ZalveLix.WindowViews
{
    /// <summary>
    /// A message with a 确定 button over a window, on a mask.
    /// </summary>
    public static class VDialogBox
    {
        public static void Show(Window owner, IEnumerable<Inline> lines)
        {
            // The id depends only on the owner, so two dialogs opened on one window share it.
            var id = $"dialog{owner.GetHashCode()}";
            var text = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12) };
            text.Inlines.AddRange(lines);
            var ok = new Button { Content = "确定", MinWidth = 72, HorizontalAlignment = HorizontalAlignment.Right };
            ok.Click += (_, _) => VMaskLayer.Close(id);
            var panel = new StackPanel { Children = { text, ok } };
            var box = new Border { Background = Brushes.White, Padding = new Thickness(16), MinWidth = 260, Child = panel };
            VMaskLayer.Show(id, (UIElement)owner.Content, box);
        }
    }
}
