using CommunityToolkit.Mvvm.ComponentModel;
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Numbered names: each phone, in the given order, gets prefix + (start + its index).
    /// </summary>
    public partial class BatchUpdateDiskNameViewModel : ViewModelBase
    {
        private readonly List<PhoneItemViewModel> items;

        [ObservableProperty]
        private string prefix = "";

        [ObservableProperty]
        private string startNumber = "1";

        /// <summary>
        /// Old name (Key) and new name (Value) of each phone.
        /// </summary>
        [ObservableProperty]
        private List<KeyValuePair<string, string>> preview = [];

        public BatchUpdateDiskNameViewModel(List<PhoneItemViewModel>? items)
        {
            this.items = items ?? [];
            RefreshPreview();
        }

        partial void OnPrefixChanged(string value) => RefreshPreview();

        partial void OnStartNumberChanged(string value) => RefreshPreview();

        private List<string> NewNames()
        {
            var start = StartNumber.IsNumber() && int.TryParse(StartNumber, out var n) ? n : 1;
            return items.Select((x, i) => $"{Prefix?.Trim()}{start + i}").ToList();
        }

        private void RefreshPreview()
        {
            var names = NewNames();
            Preview = items.Select((x, i) => new KeyValuePair<string, string>(x.Phone.diskName, names[i])).ToList();
        }

        public async void Ok()
        {
            if (string.IsNullOrWhiteSpace(Prefix))
            {
                VToastBox.Show(View.Get()!, "请输入名称前缀", 60, 170);
                return;
            }
            if (!StartNumber.IsNumber() || !int.TryParse(StartNumber, out _))
            {
                VToastBox.Show(View.Get()!, "起始编号请输入数字", 60, 170);
                return;
            }
            var names = NewNames();
            var res = await VLogic.BatchUpdateDiskName(items.Select((x, i) => (x.Phone.id, names[i])).ToList());
            if (res?.IsSuccess == true)
                View.Get()!.DialogResult = true;
            else
                VToastBox.Show(View.Get()!, res?.msg ?? "修改失败", 60, 170);
        }

        public void Cancel() => View.Get()?.Close();
    }
}
