using System.Collections.Generic;
using UnityEngine;

namespace Fox.UI
{
    /// <summary>
    /// A screen with a list of items made from a prefab under a parent, one per data entry.
    /// </summary>
    public abstract class UIListPanel<TItem, TData> : ScreenBaseOverride where TItem : UIListItem<TData>
    {
        [SerializeField] private TItem _itemPrefab;
        [SerializeField] private Transform _itemParent;

        private readonly List<TItem> _items = new List<TItem>();

        /// <summary>
        /// Makes as many items as there are entries, reusing earlier ones; the spare ones are hidden.
        /// </summary>
        protected void CreateItems(TData[] data)
        {
            while (_items.Count < data.Length)
            {
                _items.Add(Instantiate(_itemPrefab, _itemParent));
            }
            for (var i = 0; i < _items.Count; i++)
            {
                _items[i].gameObject.SetActive(i < data.Length);
            }
        }

        protected void UpdateItems(TData[] data)
        {
            for (var i = 0; i < data.Length && i < _items.Count; i++)
            {
                _items[i].DataItem = data[i];
                _items[i].RefreshContent(i);
            }
        }

        /// <summary>
        /// Removes the made items, so the saved panel holds none.
        /// </summary>
        public virtual void PrepareForPrefabSave()
        {
            foreach (var item in _items)
            {
                Destroy(item.gameObject);
            }
            _items.Clear();
        }
    }
}
