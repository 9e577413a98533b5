using System.Windows.Controls;

namespace ZalveLix.Views.CloudPhone
{
    public partial class RenewalView : UserControl
    {
        public RenewalView()
        {
            InitializeComponent();
        }
    }
}
