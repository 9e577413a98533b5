using System.Windows;
using System.Windows.Controls;

namespace ZalveLix.Pages.User
{
    public partial class PersonalInfoView : UserControl
    {
        public PersonalInfoView()
        {
            InitializeComponent();
        }
    }
}
