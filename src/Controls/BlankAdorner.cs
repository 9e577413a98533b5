/*
 * Draws an overlay above an element in its adorner layer. A single Grid holds the optional black
 * backdrop and the centred content. On every layout pass it is sized and placed to exactly the
 * adorned element's rendered size.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalveLix.Controls
{
    /// <summary>
    /// Covers the adorned element with a black backdrop of the given opacity (none when null)
    /// and shows the content centred on it.
    /// </summary>
    public class BlankAdorner : Adorner
    {
        private readonly Grid host;

        public BlankAdorner(UIElement adorned, UIElement content, double? backgroundOpacity) : base(adorned)
        {
            // Without a backdrop the grid is transparent and ignores hit-testing, so clicks reach
            // the element underneath; with one, the grid takes the mouse.
            host = new Grid
            {
                Background = backgroundOpacity is double opacity
                    ? new SolidColorBrush(Colors.Black) { Opacity = opacity }
                    : Brushes.Transparent,
                IsHitTestVisible = backgroundOpacity != null
            };
            if (content is FrameworkElement fe)
            {
                fe.HorizontalAlignment = HorizontalAlignment.Center;
                fe.VerticalAlignment = VerticalAlignment.Center;
            }
            host.Children.Add(content);
            // Registers the grid as the adorner's only visual child, which VisualChildrenCount and
            // GetVisualChild then report.
            AddVisualChild(host);
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => host;

        protected override Size MeasureOverride(Size constraint)
        {
            host.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            host.Arrange(new Rect(AdornedElement.RenderSize));
            return finalSize;
        }
    }
}
