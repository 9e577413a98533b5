using System.Windows;

namespace ZalveLix.Extensions
{
    /// <summary>
    /// One page of a list and whether more pages follow.
    /// </summary>
    public class PageResult<T>
    {
        public bool HasNext { get; init; }
        public IEnumerable<T> Data { get; init; } = [];
    }

    public static class ListExtensions
    {
        /// <summary>
        /// Page pageIndex (1-based) of pageSize items.
        /// </summary>
        public static PageResult<T> Paginate<T>(this IEnumerable<T> src, int pageIndex, int pageSize)
        {
            var list = src as IList<T> ?? src.ToList();
            var skip = Math.Max(pageIndex - 1, 0) * pageSize;
            return new PageResult<T>
            {
                Data = list.Skip(skip).Take(pageSize).ToList(),
                HasNext = skip + pageSize < list.Count
            };
        }

        public static void ShowAndActivate(this Window w)
        {
            if (w.WindowState == WindowState.Minimized)
                w.WindowState = WindowState.Normal;
            w.Show();
            w.Activate();
        }
    }
}
