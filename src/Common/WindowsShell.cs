using System.Diagnostics;

namespace ZalveLix.Common
{
    public static class WindowsShell
    {
        /// <summary>
        /// Opens the address in the default browser.
        /// </summary>
        public static void Start(string url) => Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
    }
}
