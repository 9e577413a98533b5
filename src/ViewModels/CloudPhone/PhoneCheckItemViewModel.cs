using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// A phone with a check box, for the dialogs that let the user pick phones.
    /// </summary>
    public partial class PhoneCheckItemViewModel : ViewModelBase
    {
        public PhoneCheckItemViewModel(CloudPhoneModel phone) => Phone = phone;

        public CloudPhoneModel Phone { get; }

        [ObservableProperty]
        private bool isChecked;
    }
}
