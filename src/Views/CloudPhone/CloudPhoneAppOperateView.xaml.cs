/*
 * Code-behind for the app operation panel: binds the view model and hands it this view, then
 * forwards load and unload, header drag, close, search, clear, both check box kinds and the
 * command button to it. Key presses in the search box and clicks on the search button both go to
 * the same Search, which receives the event args.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.CloudPhone
{
    public partial class CloudPhoneAppOperateView : UserControl
    {
        private CloudPhoneAppOperateViewModel VM => (CloudPhoneAppOperateViewModel)DataContext;

        public CloudPhoneAppOperateView(CloudPhoneAppOperateViewModel vm)
        {
            DataContext = vm;
            vm.View = this;
            InitializeComponent();
        }

        /// <summary>
        /// WPF can raise Loaded and Unloaded more than once as the panel enters and leaves the
        /// tree, and the view model's pair runs each time.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) => VM.Loaded();

        private void UserControl_Unloaded(object sender, RoutedEventArgs e) => VM.UnLoaded();

        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) => VM.Move();

        private void Close_Click(object sender, RoutedEventArgs e) => VM.Close();

        private void Search_KeyDown(object sender, KeyEventArgs e) => VM.Search(e);

        private void Search_Click(object sender, RoutedEventArgs e) => VM.Search(e);

        private void Clear_Click(object sender, RoutedEventArgs e) => VM.ClearText();

        private void AllCheck_Click(object sender, RoutedEventArgs e) => VM.AllCheckBox();

        private void ItemCheck_Click(object sender, RoutedEventArgs e) => VM.ItemCheckBox();

        private void Cmd_Click(object sender, RoutedEventArgs e) => VM.Cmd();
    }
}
