using System.Windows;
using System.Windows.Controls;

namespace ZalveLix.Pages.CloudPhone
{
    public partial class Auth : UserControl
    {
        public static long DefaultId { get; set; }

        public Auth()
        {
            InitializeComponent();
        }
    }
}
