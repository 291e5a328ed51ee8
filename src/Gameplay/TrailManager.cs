/*
 * Static registry of UI target transforms for the countdown, coin tally and heart icons. UI
 * objects register and deregister themselves, and other code queries them as destinations. Each
 * getter logs an error and returns null when nothing suitable is registered.
 */
using System.Collections.Generic;
using Valdaro.UI;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public static class TrailManager
    {
        private static readonly List<UILife> _hearts = new List<UILife>();
        private static Transform _time;
        private static Transform _coinTally;

        public static void RegisterTimeTransform(Transform t)
        {
            if (t != null)
            {
                _time = t;
            }
        }

        /// <summary>
        /// Clears only when the same transform is registered, so an older object deregistering
        /// can't remove a newer registration.
        /// </summary>
        public static void DeregisterTimeTransform(Transform t)
        {
            if (t == null) return;

            if (ReferenceEquals(_time, t))
            {
                _time = null;
            }
        }

        public static Transform GetTimeTarget()
        {
            if (_time != null) return _time;

            Debug.LogError("Unable to find TimeTally transform.");
            return null;
        }


        public static void RegisterCoinTallyTransform(Transform t)
        {
            if (t != null)
            {
                _coinTally = t;
            }
        }

        public static void DeregisterCoinTallyTransform(Transform t)
        {
            if (t == null) return;

            if (ReferenceEquals(_coinTally, t))
            {
                _coinTally = null;
            }
        }

        public static Transform GetCoinTarget()
        {
            if (_coinTally != null) return _coinTally;

            Debug.LogError("Unable to find CoinTally transform.");
            return null;
        }


        public static void RegisterHeartTallyIcon(UILife l)
        {
            if (l == null) return;

            // Hearts are kept without duplicates.
            if (!_hearts.Contains(l))
            {
                _hearts.Add(l);
            }
        }

        public static void DeregisterHeartTallyIcon(UILife l)
        {
            if (l == null) return;

          // Removes every copy in the list.
          while (_hearts.Contains(l))
          {
              _hearts.Remove(l);
          }
        }

        /// <summary>
        /// Picks the rightmost consumed heart if any heart is consumed, and otherwise the leftmost
        /// heart. E.g. hearts at x 0, 1 and 2 with the first two consumed yield the one at 1; with
        /// none consumed, the one at 0.
        /// </summary>
        public static Transform GetHeartTarget()
        {
            if (_hearts.Count <= 0)
            {
                Debug.LogError("No HeartTally transform(s) are registered.");
                return null;
            }

            UILife firstHeart = null;
            foreach (var heart in _hearts)
            {
                if (firstHeart == null)
                {
                    firstHeart = heart;
                    continue;
                }
                // Among consumed hearts, the one further right wins.
                if (firstHeart.Consumed && heart.Consumed)
                {
                    if (firstHeart.PickupTarget.position.x < heart.PickupTarget.position.x)
                    {
                        firstHeart = heart;
                        continue;
                    }
                }
                // An unconsumed pick gives way to any consumed heart.
                if ( !firstHeart.Consumed && heart.Consumed)
                {
                    firstHeart = heart;
                    continue;
                }
                // With no consumed heart so far, the leftmost heart wins.
                if (!firstHeart.Consumed && firstHeart.PickupTarget.position.x > heart.PickupTarget.position.x)
                {
                    firstHeart = heart;
                    continue;
                }
            }

            if (firstHeart != null) return firstHeart.PickupTarget;

            Debug.LogError("Unable to find HeartTally transform.");
            return null;
        }
    }
}
