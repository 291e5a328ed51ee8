namespace Fox.UI
{
    /// <summary>
    /// Look of the screens; the screen manager passes none.
    /// </summary>
    public interface IGUITheme
    {
    }
}
