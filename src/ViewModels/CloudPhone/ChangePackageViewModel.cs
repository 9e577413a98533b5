/*
 * Wraps a ChangePackageModel with a selection flag, both exposed as observable properties so the
 * view updates when either changes.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZalveLix.Models;

namespace ZalveLix.ViewModels.CloudPhone
{
    public partial class ChangePackageViewModel : ViewModelBase
    {
        [ObservableProperty]
        private ChangePackageModel model;

        [ObservableProperty]
        private bool isSelected;
    }
}
