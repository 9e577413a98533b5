using System.Windows;
using System.Windows.Media;

namespace ZalveLix.Controls
{
    /// <summary>
    /// A modal mask over an element: a dimmed backdrop that takes the mouse, with the content
    /// centred on it.
    /// </summary>
    public class VVisualMaskLayer : BlankAdorner
    {
        public VVisualMaskLayer(UIElement adorned, UIElement content) : base(adorned, content, 0.4)
        {
        }

        /// <summary>
        /// The masked element.
        /// </summary>
        public Visual UIElementVisual => AdornedElement;
    }
}
