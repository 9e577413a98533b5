namespace ZalveLix.Foundation
{
    /// <summary>
    /// Local view settings, kept as settings.json in the user's data folder.
    /// </summary>
    public class VSettings
    {
        private static VSettings? current;

        private static string FilePath => Path.Combine(V.UserDataDir, "settings.json");

        /// <summary>
        /// Tile size: "小视图", "中视图" or "大视图".
        /// </summary>
        public string ItemViewSizeMode { get; set; } = "中视图";

        public static VSettings Get()
            => current ??= (File.Exists(FilePath) ? File.ReadAllText(FilePath).Json<VSettings>() : null) ?? new VSettings();

        public void Save() => File.WriteAllText(FilePath, this.Json());
    }
}
