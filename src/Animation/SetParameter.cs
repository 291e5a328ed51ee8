/*
 * Copies bool, int, float and trigger values configured in the inspector from a state on one
 * animator to the Animator that FoxBase.GetComponentInChildrenOnly returns for that animator's
 * transform. On state enter it applies every entry with Use.UseInEnter set, and on state exit
 * every entry with UseInExit set, so an entry with both flags is applied twice. The Parameter
 * classes are serializable records that each hold a parameter name, a value where the type has
 * one, and a ParameterUse pair of flags.
 */
using System.Collections.Generic;
using Fox;
using UnityEngine;

namespace Valdaro.Animation
{
    public class SetParameter : StateMachineBehaviour
    {
        public List<ParameterTypeBool> Bools;
        public List<ParameterTypeInt> Ints;
        public List<ParameterTypeTrigger> Triggers;
        public List<ParameterTypeFloat> Floats;
        
        /// <summary>
        /// Holds the Animator only between callbacks; each callback looks it up again before using
        /// it.
        /// </summary>
        private Animator _childAnimator;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // The lookup is repeated on every enter rather than reused from an earlier call. The
            // lists are then applied in a fixed order: bools, ints, floats, triggers.
            _childAnimator = FoxBase.GetComponentInChildrenOnly<Animator>(animator.transform);

            foreach (var boolParam in Bools)
            {
                if (boolParam.Use.UseInEnter)
                {
                    _childAnimator.SetBool(boolParam.Name, boolParam.Value);
                }
            }
            foreach (var intParam in Ints)
            {
                if (intParam.Use.UseInEnter)
                {
                    _childAnimator.SetInteger(intParam.Name, intParam.Value);
                }
            }
            foreach (var floatParam in Floats)
            {
                if (floatParam.Use.UseInEnter)
                {
                    _childAnimator.SetFloat(floatParam.Name, floatParam.Value);
                }
            }
            // Triggers carry no value; setting one only arms it until a transition of the target
            // animator consumes it.
            foreach (var triggerParam in Triggers)
            {
                if (triggerParam.Use.UseInEnter)
                {
                    _childAnimator.SetTrigger(triggerParam.Name);
                }
            }
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Runs the same four passes as enter but filters on UseInExit. Writing a different
            // value on exit than on enter therefore needs a separate entry for the same parameter
            // name.
            _childAnimator = FoxBase.GetComponentInChildrenOnly<Animator>(animator.transform);
            
            foreach (var boolParam in Bools)
            {
                if (boolParam.Use.UseInExit)
                {
                    _childAnimator.SetBool(boolParam.Name, boolParam.Value);
                }
            }
            foreach (var intParam in Ints)
            {
                if (intParam.Use.UseInExit)
                {
                    _childAnimator.SetInteger(intParam.Name, intParam.Value);
                }
            }
            foreach (var floatParam in Floats)
            {
                if (floatParam.Use.UseInExit)
                {
                    _childAnimator.SetFloat(floatParam.Name, floatParam.Value);
                }
            }
            foreach (var triggerParam in Triggers)
            {
                if (triggerParam.Use.UseInExit)
                {
                    _childAnimator.SetTrigger(triggerParam.Name);
                }
            }
        }
    }

    /// <summary>
    /// Bool entry whose Value is written to the parameter named Name.
    /// </summary>
    [System.Serializable]
    public class ParameterTypeBool
    {
        public string Name;
        public bool Value;
        public ParameterUse Use;
    }
    
    /// <summary>
    /// Trigger entry: only Name and the flags matter, since SetTrigger takes no value.
    /// </summary>
    [System.Serializable]
    public class ParameterTypeTrigger
    {
        public string Name;
        public ParameterUse Use;
    }
    
    [System.Serializable]
    public class ParameterTypeInt
    {
        public string Name;
        public int Value;
        public ParameterUse Use;
    }
    
    [System.Serializable]
    public class ParameterTypeFloat
    {
        public string Name;
        public float Value;
        public ParameterUse Use;
    }
    
    /// <summary>
    /// Decides which of the two callbacks apply an entry. With both flags false, the entry is never
    /// applied.
    /// </summary>
    [System.Serializable]
    public class ParameterUse
    {
        public bool UseInEnter;
        public bool UseInExit;
    }
}
