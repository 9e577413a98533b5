/*
 * Natural string ordering that walks both strings together. It compares digit runs by numeric
 * value and other characters one at a time, ignoring case in the current culture.
 */
namespace ZalveLix.Utils
{
    /// <summary>
    /// Orders strings with their digit runs compared as numbers, so "云机2" comes before "云机10".
    /// </summary>
    public class VNaturalSortComparer : IComparer<string>
    {
        public static VNaturalSortComparer Instance { get; } = new();

        public int Compare(string? x, string? y)
        {
            // A null sorts before any string, and two nulls are equal.
            if (x == null || y == null) return string.Compare(x, y, StringComparison.Ordinal);
            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int si = i, sj = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    var a = x[si..i].TrimStart('0');
                    var b = y[sj..j].TrimStart('0');
                    // Leading zeros are trimmed first, so "007" equals "7". After that the longer
                    // run is the bigger number, so "12" beats "9", and runs of equal length
                    // compare digit by digit. No integer is parsed, so runs of any length work.
                    int c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
                    if (c != 0) return c;
                }
                else
                {
                    int c = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (c != 0) return c;
                    i++;
                    j++;
                }
            }
            // When one string runs out, the one with characters left sorts after it, so "ab" comes
            // before "abc". If both end together the result is 0.
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
