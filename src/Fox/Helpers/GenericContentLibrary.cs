using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// A content asset with a list of items (given by the subclass), shared constants and a version;
    /// an external library of a higher version updates the items at runtime.
    /// </summary>
    public abstract class GenericContentLibrary<TItem, TConstants> : ContentLibrary, IContentLibrary<TItem, TConstants>, IEnumerable<TItem>
        where TItem : IUpdateable<TItem>
    {
        [SerializeField] private TConstants _constants;
        [SerializeField] private int _version;
        [SerializeField] private string _externalLibUrl;

        public TConstants Constants => _constants;

        public int Version => _version;

        public string ExternalLibUrl => _externalLibUrl;

        public override string VersionStamp => $"{name}: version {_version}";

        protected abstract List<TItem> Contents { get; }

        protected bool HasReadExternal { get; private set; }

        protected List<TItem> RuntimeContent { get; private set; }

        public TItem GetItemById(string id)
        {
            return Contents.FirstOrDefault(i => i.Id == id);
        }

        /// <summary>
        /// Each external item updates the local item with its id in place, so that the objects already
        /// held see the new values (or is taken as is when there is none); these become the runtime content.
        /// </summary>
        public void ReadExternalValues(ExternalLibrary<TItem, TConstants> external)
        {
            var local = Contents;
            var content = new List<TItem>();
            foreach (var item in external.Items)
            {
                var source = local.FirstOrDefault(i => i.Id == item.Id) ?? item;
                source.ReadValues(item);
                ReadItem(source, item);
                content.Add(source);
            }
            if (external.Constants != null)
            {
                _constants = external.Constants;
            }
            _version = external.Version;
            RuntimeContent = content;
            HasReadExternal = true;
        }

        /// <summary>
        /// What a library resolves itself on each item read (such as its art).
        /// </summary>
        protected virtual void ReadItem(TItem source, TItem external)
        {
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return Contents.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
