namespace Fox.Helpers
{
    /// <summary>
    /// A content item that an external library can update by id.
    /// </summary>
    public interface IUpdateable<T>
    {
        string Id { get; }

        void ReadValues(T source);

        T Clone();
    }
}
