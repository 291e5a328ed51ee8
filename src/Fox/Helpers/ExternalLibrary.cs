using System;
using System.Collections.Generic;
using System.Linq;

namespace Fox.Helpers
{
    /// <summary>
    /// The JSON form of a content library, read from its external url or exported from the asset.
    /// </summary>
    [Serializable]
    public class ExternalLibrary<TItem, TConstants> where TItem : IUpdateable<TItem>
    {
        public int Version;
        public TConstants Constants;
        public List<TItem> Items = new List<TItem>();

        public ExternalLibrary<TItem, TConstants> Create(GenericContentLibrary<TItem, TConstants> library, TConstants constants)
        {
            Version = library.Version;
            Constants = constants;
            Items = library.ToList();
            return this;
        }
    }
}
