namespace Fox
{
    /// <summary>
    /// A poolable object with no state of its own to save or restore.
    /// </summary>
    public class SimplePoolable : PoolableFoxBase
    {
    }
}
