namespace ZalveLix.Foundation
{
    /// <summary>
    /// Orientation of the monitor tiles; the default is landscape.
    /// </summary>
    public enum VScreenDirection
    {
        Horizontal,
        Vertical
    }
}
