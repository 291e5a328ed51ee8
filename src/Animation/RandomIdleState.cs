/*
 * On entering its state machine, hands idle selection to the PassengerVisual on the animator's
 * grandparent transform, so that two-level hierarchy must exist.
 */
using Valdaro.Visuals;
using UnityEngine;

namespace Valdaro.Animation
{
    public class RandomIdleState : StateMachineBehaviour
    {
        public override void OnStateMachineEnter(Animator animator, int stateMachinePathHash)
        {
            PassengerVisual passengerVisual = animator.transform.parent.transform.parent.GetComponent<PassengerVisual>();
            passengerVisual.RandomIdleState();
        }
    }
}
