/*
 * Group dialog logic: Ok trims the name, then either adds a new group or renames Group on the
 * server. The dialog closes with a true result on success.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Adds a group (Group null) or renames Group.
    /// </summary>
    public partial class EditGroupViewModel : ViewModelBase
    {
        public string Title { get; set; } = "";
        public MultiWinMonitorGroupViewModel? Group { get; set; }

        [ObservableProperty]
        private string name = "";

        public async void Ok()
        {
            // An empty name is not refused here; it is sent as it is.
            var name = Name?.Trim() ?? "";
            var res = Group == null
                ? await VLogic.AddMultiWindowMonitorGroup(name)
                : await VLogic.UpdateMultiWindowMonitorGroupName(Group.GroupId, name);
            if (res?.IsSuccess == true)
            {
                // Only a rename updates a local view model; a new group is not added to any list
                // here.
                if (Group != null)
                    Group.GroupName = name;
                View.Get()!.DialogResult = true;
            }
            else
            {
                VToastBox.Show(View.Get()!, res?.msg ?? "操作失败", 60, 170);
            }
        }

        public void Cancel() => View.Get()?.Close();
    }
}
