/*
 * Small string, brush and collection helpers used as extension methods.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace ZalveLix
{
    public static class Extends
    {
        /// <summary>
        /// Parses a colour string such as "#FF0000" through BrushConverter; an unparseable string
        /// makes the converter throw.
        /// </summary>
        public static SolidColorBrush Brush(this string hex) => (SolidColorBrush)new BrushConverter().ConvertFromString(hex)!;

        public static T Brush<T>(this string hex) where T : Brush => (T)new BrushConverter().ConvertFromString(hex)!;

        /// <summary>
        /// A mainland mobile number: 11 digits starting with 1.
        /// </summary>
        public static bool IsPhone(this string s) => Regex.IsMatch(s ?? "", "^1[3-9][0-9]{9}$");

        /// <summary>
        /// Null is matched as an empty string, so null and "" both give false.
        /// </summary>
        public static bool IsNumber(this string s) => Regex.IsMatch(s ?? "", "^[0-9]+$");

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> src) => new(src);

        /// <summary>
        /// Runs at once over the whole sequence.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> src, Action<T> a)
        {
            foreach (var item in src)
                a(item);
        }
    }
}
