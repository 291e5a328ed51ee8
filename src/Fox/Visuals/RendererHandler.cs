namespace Fox.Visuals
{
    /// <summary>
    /// Marks an object whose renderers are handled together; the game only references it.
    /// </summary>
    public class RendererHandler : FoxBase
    {
    }
}
