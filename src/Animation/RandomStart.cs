/*
 * Each time its state is entered, writes a new random float between Min and Max, both inclusive,
 * to the named animator parameter.
 */
using UnityEngine;

namespace Valdaro.Animation
{
    public class RandomStart : StateMachineBehaviour
    {
        public string RandomValue = "Random";
        public float Min;
        public float Max = 1;
        
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            animator.SetFloat(RandomValue, Random.Range(Min, Max));
        }
    }
}
