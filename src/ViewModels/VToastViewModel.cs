using ZalveLix.WindowViews;

namespace ZalveLix.ViewModels
{
    /// <summary>
    /// A short notice over the main window.
    /// </summary>
    public static class VToastViewModel
    {
        public static void Show(string text) => VToastBox.Show(V.MainWindow, text, 60, 170, 2000);
    }
}
