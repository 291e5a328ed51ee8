// Stand-in for the Unity engine: AsyncOperation and ResourceRequest, finished by the player loop.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;
        internal Func<AsyncOperation, bool> _tryFinish;
        internal int _startFrame = Time.frameCount;

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone)
                {
                    value(this);
                }
                else
                {
                    _completed += value;
                }
            }
            remove => _completed -= value;
        }

        internal bool TryFinish() => _tryFinish == null || _tryFinish(this);

        internal void Finish()
        {
            if (isDone)
            {
                return;
            }
            isDone = true;
            progress = 1f;
            _completed?.Invoke(this);
        }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Func<Object> _load;
        private Object _asset;

        public Object asset
        {
            get
            {
                if (!isDone)
                {
                    Load();
                    Finish();
                }
                return _asset;
            }
        }

        internal void Load()
        {
            if (_load != null)
            {
                _asset = _load();
                _load = null;
            }
        }
    }
}
