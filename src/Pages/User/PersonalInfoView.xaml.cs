using System.Windows;
using System.Windows.Controls;
using ZalveLix.Business;

namespace ZalveLix.Pages.User
{
    /// <summary>
    /// Profile page: the user's phone number, changed through UpdatePhone or UpdatePhone2.
    /// </summary>
    public partial class PersonalInfoView : UserControl
    {
        public PersonalInfoView()
        {
            InitializeComponent();
            xPhone.Text = V.User.phoneNumber;
        }

        private async void UpdatePhone_Click(object sender, RoutedEventArgs e)
        {
            new UpdatePhone { Owner = V.MainWindow }.ShowDialog();
            // The window posts the new number itself; the user is read back from the server.
            var res = await VLogic.GetUserInfo();
            if (res?.IsSuccess == true && res.As() is { } user)
                V.User = user;
            xPhone.Text = V.User.phoneNumber;
        }

        private void BindPhone_Click(object sender, RoutedEventArgs e)
        {
            // On success the page sets V.User.phoneNumber and calls MyInformation, which replaces
            // this view with a fresh one.
            var page = new UpdatePhone2();
            var window = new Window
            {
                Title = "绑定新手机号",
                Content = page,
                Owner = V.MainWindow,
                Width = 360,
                SizeToContent = SizeToContent.Height,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            UI.SetTag(page, window);
            window.ShowDialog();
        }
    }
}
