using System.Windows;

namespace ZalveLix
{
    /// <summary>
    /// An attached Tag; a hosted page finds its host window through it.
    /// </summary>
    public static class UI
    {
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.RegisterAttached("Tag", typeof(object), typeof(UI), new PropertyMetadata(null));

        public static object? GetTag(DependencyObject d) => d.GetValue(TagProperty);

        public static void SetTag(DependencyObject d, object? value) => d.SetValue(TagProperty, value);
    }
}
