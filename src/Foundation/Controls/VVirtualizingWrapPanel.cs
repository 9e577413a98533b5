// SKELETON (monitor helper replaces)
using System.Windows.Controls;

namespace ZalveLix.Foundation.Controls
{
    public class VVirtualizingWrapPanel : VirtualizingPanel
    {
        public void SetVerticalOffset(double offset) { }
    }
}
