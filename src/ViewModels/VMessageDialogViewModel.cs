/*
 * Builds a message dialog from a title and inline text, shows it modally through VDialogPageView,
 * and closes it by setting DialogResult, which ShowDialog then returns.
 */
using System.Windows.Documents;
using ZalveLix.Views;

namespace ZalveLix.ViewModels
{
    /// <summary>
    /// A modal question with 确定/取消; ShowDialog returns true for 确定.
    /// </summary>
    public class VMessageDialogViewModel : ViewModelBase
    {
        public string Title { get; init; } = "";

        public List<Inline> Message { get; init; } = [];

        /// <summary>
        /// Plain text becomes a single Run.
        /// </summary>
        public static bool? ShowDialog(string title, string message) => ShowDialog(title, [new Run(message)]);

        public static bool? ShowDialog(string title, IEnumerable<Inline> message)
            => VDialogPageView.ShowDialog(new VMessageDialogView(new VMessageDialogViewModel { Title = title, Message = message.ToList() }));

        public void Ok() => Close(true);

        public void Cancel() => Close(false);

        private void Close(bool result)
        {
            // If the view is not yet hosted in a window, nothing happens.
            if (View?.Get() is { } window)
                window.DialogResult = result;
        }
    }
}
