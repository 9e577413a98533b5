using System.Windows.Controls;

namespace ZalveLix.Views.CloudPhone
{
    public partial class MultiSelectCountView : UserControl
    {
        public MultiSelectCountView()
        {
            InitializeComponent();
        }
    }
}
