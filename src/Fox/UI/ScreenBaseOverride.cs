namespace Fox.UI
{
    /// <summary>
    /// A screen whose game class overrides the base hooks (Initialize, Show, Shown, Hide, Hidden).
    /// </summary>
    public abstract class ScreenBaseOverride : ScreenBase
    {
    }
}
