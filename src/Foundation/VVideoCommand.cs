namespace ZalveLix.Foundation
{
    /// <summary>
    /// Builds the JSON commands that a phone applies; each result is one JSON object.
    /// </summary>
    public static class VVideoCommand
    {
        /// <summary>
        /// Types the text on the phone; the phone answers "KeyoardInfo" with the task id.
        /// </summary>
        public static string InputText(string text, int mode, string taskId)
            => new { type = "inputText", taskId, @params = new { text, mode } }.Json();

        /// <summary>
        /// Puts the text on the phone's clipboard; the phone answers "cutting" with the task id.
        /// </summary>
        public static string Cutting(string text, string taskId)
            => new { type = "cutting", taskId, @params = new { text } }.Json();

        /// <summary>
        /// A tap at a point given as fractions (0..1) of the screen.
        /// </summary>
        public static string Touch(double x, double y)
            => new { type = "touch", @params = new { x = Math.Round(x, 4), y = Math.Round(y, 4) } }.Json();
    }
}
