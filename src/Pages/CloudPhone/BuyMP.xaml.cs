using System.Windows;
using System.Windows.Controls;

namespace ZalveLix.Pages.CloudPhone
{
    public partial class BuyMP : UserControl
    {
        public string FromPhoneType { get; set; } = "";

        public string FromAndroidVersion { get; set; } = "";

        public BuyMP()
        {
            InitializeComponent();
        }
    }
}
