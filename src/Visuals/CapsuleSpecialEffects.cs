/*
 * Drives a capsule's up and down animation from how its height changes between frames, and
 * switches to a fixed gift presentation once ShowGiftRevealEffect is called. Start records the
 * starting position. Each Update compares the current height with the last one and sets the two
 * movement flags on the animator. After the reveal sets showingAsGift, Update stops touching the
 * flags.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Visuals
{
    public class CapsuleSpecialEffects : LiftSpecialEffects
    {
        [UsedImplicitly]
        [SerializeField] private List<GameObject> _objectsToShowOnGifting;

        private Vector3 previousPos;
        private bool showingAsGift;
        
        public override void ShowGiftRevealEffect()
        {
            foreach (GameObject go in _objectsToShowOnGifting)
            {
                go.SetActive(true);
            }
            showingAsGift = true;
            // Closing the capsule and forcing IsGoingUp means the reveal always plays as an
            // open-free upward move, whatever the capsule was doing.
            Animator.SetBool("Open", false);
            Animator.SetBool("IsGoingUp", true);
        }


        private void Start()
        {
            previousPos = transform.position;
        }

        private void Update()
        {
            if (showingAsGift)
            {
                // Returning before previousPos is updated makes the reveal permanent, because
                // nothing in this class clears showingAsGift.
                return;
            }

            // A 0.01 unit dead zone keeps tiny jitter from flipping the animation; moving from y
            // 5.00 to 4.98 counts as going down.
            if (previousPos.y + 0.01f < transform.position.y)
            {
                Animator.SetBool("IsGoingUp", true);
                Animator.SetBool("IsGoingDown", false);
            }
            else if (previousPos.y - 0.01f > transform.position.y)
            {
                Animator.SetBool("IsGoingUp", false);
                Animator.SetBool("IsGoingDown", true);
            }
            else
            {
                Animator.SetBool("IsGoingUp", false);
                Animator.SetBool("IsGoingDown", false);
            }

            previousPos = transform.position;
        }
    }
}
