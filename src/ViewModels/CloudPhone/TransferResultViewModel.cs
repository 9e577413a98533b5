/*
 * Holds a transfer's outcome for the result dialog; the title follows IsSuccess, and Close shuts
 * the hosting window.
 */
using ZalveLix.Views;

namespace ZalveLix.ViewModels.CloudPhone
{
    /// <summary>
    /// The outcome of a transfer.
    /// </summary>
    public partial class TransferResultViewModel : ViewModelBase
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; } = "";
        public string Title => IsSuccess ? "转移成功" : "转移失败";

        public void Close() => View.Get()?.Close();
    }
}
