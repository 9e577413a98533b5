/*
 * Dialog logic for pushing one chosen file to several phones. ChooseFile fills FilePath through a
 * file picker filtered by FileType. Ok sends the type, the ids and the path to VLogic.PushFile. On
 * success it closes the dialog with a true result; on failure it shows a toast on the dialog,
 * which stays open.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Win32;
using ZalveLix.Business;
using ZalveLix.Views;
using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// Pushes one file to the phones of CardIds (phone ids): FileType 1 installs an APK, 2 stores a file.
    /// </summary>
    public partial class BatchFilePushViewModel : ViewModelBase
    {
        public int FileType { get; set; }
        public List<long> CardIds { get; set; } = [];

        /// <summary>
        /// Any FileType other than 1 gets the file title and the all-files filter.
        /// </summary>
        public string Title => FileType == 1 ? "推送APK" : "推送文件";

        [ObservableProperty]
        private string filePath = "";

        public void ChooseFile()
        {
            var dialog = new OpenFileDialog
            {
                Filter = FileType == 1 ? "APK文件|*.apk" : "所有文件|*.*"
            };
            if (dialog.ShowDialog() == true)
                FilePath = dialog.FileName;
        }

        public async void Ok()
        {
            // Only an empty path is refused here.
            if (string.IsNullOrEmpty(FilePath))
            {
                VToastBox.Show(View.Get()!, "请选择文件", 60, 170);
                return;
            }
            var res = await VLogic.PushFile(FileType, CardIds, FilePath);
            if (res?.IsSuccess == true)
            {
                VToastBox.ShowSuccess(res.msg ?? "推送成功");
                // Setting DialogResult closes the dialog and makes its ShowDialog return true.
                View.Get()!.DialogResult = true;
            }
            else
            {
                VToastBox.Show(View.Get()!, res?.msg ?? "推送失败", 60, 170);
            }
        }

        public void Cancel() => View.Get()?.Close();
    }
}
