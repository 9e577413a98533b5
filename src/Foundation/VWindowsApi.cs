using System.Diagnostics;

namespace ZalveLix.Foundation
{
    public static class VWindowsApi
    {
        /// <summary>
        /// Opens the folder in Explorer, with the file selected when one is named.
        /// </summary>
        public static void OpenFolderAndSelectItem(string folder, string file)
        {
            var args = string.IsNullOrEmpty(file) ? $"\"{folder}\"" : $"/select,\"{Path.Combine(folder, file)}\"";
            Process.Start(new ProcessStartInfo("explorer.exe", args) { UseShellExecute = true });
        }
    }
}
