/*
 * Lets code fetch and apply an external library without knowing the concrete asset type.
 */
namespace Fox.Helpers
{
    public interface IContentLibrary<TItem, TConstants> where TItem : IUpdateable<TItem>
    {
        string ExternalLibUrl { get; }

        int Version { get; }

        void ReadExternalValues(ExternalLibrary<TItem, TConstants> external);
    }
}
