using UnityEngine;

namespace Fox.Helpers
{
    /// <summary>
    /// Base of the content assets (ScriptableObjects) that the game loads from Resources.
    /// </summary>
    public abstract class ContentLibrary : ScriptableObject
    {
        public virtual string VersionStamp => name;
    }
}
