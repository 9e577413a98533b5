/*
 * Shows a short notice, either text or an image, in a rounded coloured box over a window or
 * element, and takes it away after a delay. Every public overload ends in the private Show. The
 * ownerless text overload and the ShowSuccess, ShowError and ShowWarning shortcuts use
 * V.MainWindow as the owner. The private Show runs on the owner's dispatcher, adds the box as an
 * adorner under a fresh name, and starts a timer that removes that name.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ZalveLix.Common;
using ZalveLix.Controls;
using ZalveLix.Enums;

namespace ZalveLix.WindowViews
{
    /// <summary>
    /// Short notices drawn as an adorner over a window or page, removed after a while.
    /// (a, b) are the notice's two side lengths.
    /// </summary>
    public static class VToastBox
    {
        public static void Show(FrameworkElement owner, string? text, int a, int b, int durationMs = 2000, VToastState state = VToastState.Info)
        {
            var body = new TextBlock
            {
                Text = text,
                Foreground = Brushes.White,
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = TextAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Show(owner, body, a, b, durationMs, state);
        }

        public static void Show(string? text, int a, int b, int durationMs) => Show(V.MainWindow, text, a, b, durationMs);

        /// <summary>
        /// Image notices always use the Success look and last 2000 ms.
        /// </summary>
        public static void Show(FrameworkElement owner, ImageSource image, int a, int b)
            => Show(owner, new Image { Source = image }, a, b, 2000, VToastState.Success);

        public static void ShowSuccess(string text) => Show(V.MainWindow, text, 60, 170, 2000, VToastState.Success);

        public static void ShowError(string text) => Show(V.MainWindow, text, 60, 170, 3000, VToastState.Error);

        public static void ShowWarning(string text) => Show(V.MainWindow, text, 60, 170, 2000, VToastState.Warning);

        private static void Show(FrameworkElement owner, UIElement body, int a, int b, int durationMs, VToastState state)
        {
            // Invoke runs the work on the owner's dispatcher thread and returns only after the box
            // has been added.
            owner.Dispatcher.Invoke(() =>
            {
                var element = owner is Window window ? (UIElement)window.Content : owner;
                var name = "toast" + Guid.NewGuid().ToString("N");
                // Width takes the larger side and MinHeight the smaller, so the order of the sides
                // does not matter: (60, 170) and (170, 60) both give a box 170 wide and at least
                // 60 tall.
                var box = new Border
                {
                    Width = Math.Max(a, b),
                    MinHeight = Math.Min(a, b),
                    Padding = new Thickness(8),
                    CornerRadius = new CornerRadius(6),
                    Background = (state switch
                    {
                        VToastState.Success => "#E0229954",
                        VToastState.Error => "#E0D9463E",
                        VToastState.Warning => "#E0E08A00",
                        _ => "#E0333333"
                    }).Brush(),
                    Child = body
                };
                // For a Window owner the adorner goes on its Content. The main window is added
                // through its own helper, but the removal below still uses that element and the
                // name.
                if (ReferenceEquals(owner, V.MainWindow))
                    VAdornerLayer.AddMainWindowBlankAdorner(name, box);
                else
                    VAdornerLayer.AddLayer(element, new BlankAdorner(element, box, null) { Name = name });
                VTimer.Timer(durationMs, timer =>
                {
                    timer.Stop();
                    VAdornerLayer.RemoveLayer(element, name);
                });
            });
        }
    }
}
