using UnityEngine;

namespace Fox
{
    /// <summary>
    /// A component that an IObjectPoolHandler keeps for reuse.
    /// </summary>
    public class PoolableFoxBase : FoxBase
    {
        /// <summary>
        /// True once the object has come back out of the pool at least once.
        /// </summary>
        public bool HasBeenResumed { get; private set; }

        public virtual void PoolNow(Transform poolRoot)
        {
            transform.SetParent(poolRoot, false);
            gameObject.SetActive(false);
        }

        public virtual void ResumePooledObject()
        {
            HasBeenResumed = true;
            gameObject.SetActive(true);
        }
    }
}
