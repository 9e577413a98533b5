using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// One app of the app operate list, with its check box.
    /// </summary>
    public partial class AppPackageViewModel : ViewModelBase
    {
        public AppPackageViewModel(AppPackageModel appPackage) => AppPackage = appPackage;

        public AppPackageModel AppPackage { get; }

        [ObservableProperty]
        private bool isChecked;
    }
}
