// Stand-in for the Unity engine: UnityEvent and UnityAction. Invoke calls the listeners added at that moment,
// in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [System.Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>
        /// Only runtime listeners are kept, with no persistent inspector-set calls, so
        /// RemoveAllListeners clears everything, while Unity's leaves persistent calls in place.
        /// </summary>
        private readonly List<System.Delegate> _listeners = new List<System.Delegate>();

        protected void Add(System.Delegate listener) => _listeners.Add(listener);

        protected void Remove(System.Delegate listener)
        {
            _listeners.RemoveAll(l => l.Equals(listener));
        }

        protected System.Delegate[] Listeners() => _listeners.ToArray();

        public void RemoveAllListeners() => _listeners.Clear();
    }

    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction listener in Listeners())
            {
                listener();
            }
        }
    }

    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> listener in Listeners())
            {
                listener(arg0);
            }
        }
    }
}
