/*
 * Each time the animator enters the state machine this behaviour sits on, writes one randomly
 * chosen entry of the ID array to the named integer parameter. An empty array writes 0 instead.
 */
using UnityEngine;

namespace Valdaro.Animation
{
    public class RandomAnimationBehavior : StateMachineBehaviour
    {
        public string m_parameterName = "idleAnimID";
        public int[] m_stateIDArray = new int[] { 0,1,2,3 }; 
        public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
            if (m_stateIDArray.Length <= 0)
            {
                animator.SetInteger(m_parameterName, 0);
                return;
            }
            
            // The integer overload of Range excludes its maximum, so the index always stays within
            // 0..Length-1.
            var random = Random.Range(0, m_stateIDArray.Length);
            var animationState = m_stateIDArray[random];
            animator.SetInteger(m_parameterName, animationState);
        }
    }
}
