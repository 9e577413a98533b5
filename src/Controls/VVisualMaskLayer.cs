using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace ZalveLix.Controls
{
    /// <summary>
    /// A modal mask over an element: a dimmed backdrop that takes the mouse, with the content
    /// centred on it.
    /// </summary>
    public class VVisualMaskLayer : Adorner
    {
        private readonly Grid host;

        public VVisualMaskLayer(UIElement adorned, UIElement content) : base(adorned)
        {
            host = new Grid { Background = new SolidColorBrush(Colors.Black) { Opacity = 0.4 } };
            if (content is FrameworkElement fe)
            {
                fe.HorizontalAlignment = HorizontalAlignment.Center;
                fe.VerticalAlignment = VerticalAlignment.Center;
            }
            host.Children.Add(content);
            AddVisualChild(host);
        }

        /// <summary>
        /// The masked element.
        /// </summary>
        public Visual UIElementVisual => AdornedElement;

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
