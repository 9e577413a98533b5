namespace ZalveLix.Common
{
    /// <summary>
    /// One shared instance of T.
    /// </summary>
    public static class SR<T> where T : new()
    {
        public static T Instance { get; } = new();
    }
}
