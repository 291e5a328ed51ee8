// Stand-in for the Unity engine: the legacy Animation component. Nothing is animated: Play starts the
// default clip (none, no play) and it counts as playing until Stop.
namespace UnityEngine
{
    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool isPlaying { get; private set; }

        public bool Play()
        {
            isPlaying = clip != null;
            return isPlaying;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    public class AnimationClip : Object
    {
    }
}
