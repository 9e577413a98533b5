using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ZalveLix.ViewModels
{
    public abstract partial class ViewModelBase : ObservableObject
    {
        /// <summary>
        /// The view that shows this view model; each view sets it.
        /// </summary>
        public FrameworkElement? View { get; set; }
    }
}
