// Stand-in for the Unity engine: the legacy Animation component. Nothing is animated: Play starts the
// default clip (none, no play) and it counts as playing until Stop.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        [System.NonSerialized] private bool _isPlaying;

        public bool isPlaying => _isPlaying;

        public bool Play()
        {
            _isPlaying = clip != null;
            return _isPlaying;
        }

        public void Stop()
        {
            _isPlaying = false;
        }
    }

    public class AnimationClip : Object
    {
    }
}
