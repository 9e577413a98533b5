using System.Windows;

namespace ZalveLix.Views
{
    /// <summary>
    /// Hosts a view in its own window owned by the main window.
    /// </summary>
    public static class VDialogPageView
    {
        private static readonly List<FrameworkElement> opened = [];

        /// <summary>
        /// Shows the view modally and returns the DialogResult its view model set.
        /// </summary>
        public static bool? ShowDialog(FrameworkElement content)
        {
            var window = Host(content);
            return window.ShowDialog();
        }

        public static void Show(FrameworkElement content) => Host(content).Show();

        /// <summary>
        /// The window that hosts the element.
        /// </summary>
        public static Window? Get(this FrameworkElement content) => content == null ? null : Window.GetWindow(content);

        /// <summary>
        /// The open dialog views of type T.
        /// </summary>
        public static List<T> GetList<T>() => opened.OfType<T>().ToList();

        private static Window Host(FrameworkElement content)
        {
            var window = new Window
            {
                Content = content,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Title = content.Tag as string ?? ""
            };
            if (V.MainWindow is { IsLoaded: true } main)
                window.Owner = main;
            opened.Add(content);
            window.Closed += (_, _) => opened.Remove(content);
            return window;
        }
    }
}
