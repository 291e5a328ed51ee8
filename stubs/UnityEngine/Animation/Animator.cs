// Stand-in for the Unity engine: Animator, AnimatorStateInfo and StateMachineBehaviour. No state machine
// runs: the animator keeps its parameters and records every trigger set, in order, in TriggersSet.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> _ints = new Dictionary<string, int>();
        private readonly Dictionary<string, bool> _bools = new Dictionary<string, bool>();

        /// <summary>Stand-in record (not Unity's): the names passed to SetTrigger, oldest first.</summary>
        public readonly List<string> TriggersSet = new List<string>();

        public float speed = 1f;

        public void SetFloat(string name, float value) => _floats[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var value) ? value : 0f;
        public void SetInteger(string name, int value) => _ints[name] = value;
        public int GetInteger(string name) => _ints.TryGetValue(name, out var value) ? value : 0;
        public void SetBool(string name, bool value) => _bools[name] = value;
        public bool GetBool(string name) => _bools.TryGetValue(name, out var value) && value;

        /// <summary>A trigger is a bool that stays set until reset (no transition consumes it here).</summary>
        public void SetTrigger(string name)
        {
            _bools[name] = true;
            TriggersSet.Add(name);
        }

        public void ResetTrigger(string name) => _bools[name] = false;
    }

    public struct AnimatorStateInfo
    {
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
        }
    }
}
