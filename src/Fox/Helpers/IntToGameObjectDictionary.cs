using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// Game objects by int key, serialized as a list of entries.
    /// </summary>
    [Serializable]
    public class IntToGameObjectDictionary
    {
        [SerializeField] private List<Entry> _entries = new List<Entry>();

        public Entry this[int key] => _entries.First(e => e.Key == key);

        public bool ContainsKey(int key)
        {
            return _entries.Any(e => e.Key == key);
        }

        [Serializable]
        public class Entry
        {
            public int Key;
            public GameObject Object;
        }
    }
}
