/*
 * Shows one passenger portrait tied to a variation id. The image is visible only when that
 * variation is unlocked, and a glow and intro animation play when the previous stage unlocked it.
 * Everything is worked out again in OnEnable from the user stats and the previous stage session,
 * so each re-enable reapplies this state and replays the animation. Tapping an unlocked portrait
 * opens the bio popup for this variation and color.
 */
using System.Linq;
using DG.Tweening;
using Fox;
using Valdaro.Core;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;

namespace Valdaro.UI
{
    public class PassengerImageVisualiser : FoxBase
    {
        [PassengerVisualVariationId]
        [SerializeField]
        private string _unlockVariationId = null;

        [PassengerColorId]
        [SerializeField]
        private string _unlockColorId = null;

        [SerializeField, UsedImplicitly]
        private Image _passenger = null;

        [SerializeField, UsedImplicitly]
        private Image _glow = null;

        [SerializeField, UsedImplicitly]
        private int _index = 0;

        private void OnEnable()
        {
            var gameManager = this.GetGameManager();
            var list = gameManager.UserStats.UnlockedPassengerVariations;
            var prevSession = gameManager.Session.PreviousStage;
            var prevList = prevSession.UnlockedPassengerVariations;
            // Current unlocks are plain ids compared directly, while the previous stage's list
            // holds objects compared by their Id.
            _passenger.enabled = list != null && list.Any(variation => variation == _unlockVariationId);
            var unlocked = prevList != null && prevList.Any(variation => variation.Id == _unlockVariationId);
            _glow.enabled = unlocked;

            if (unlocked)
            {
                var sequence = DOTween.Sequence();
                // After 1.2 s the passenger fades in from alpha 0 over 0.33 s. Then the glow fades
                // in while its scale runs from 0.75 to its set scale, bouncing back and forth 200
                // times at 0.75 s each, about 150 s.
                sequence.AppendInterval(1.2f + 0 * _index)
                        .Append(_passenger.DOFade(0, 0.33f).From())
                        .Append(_glow.DOFade(0, 0.33f).From())
                        .Join(_glow.transform.DOScale(0.75f, 0.75f).SetEase(Ease.InOutSine).From()
                                   .SetLoops(200, LoopType.Yoyo));
                Delay(1.2f + 0 * _index, () =>
                      {
                          // Only the visualiser with _index 0 plays the appear sound; every one
                          // plays its child particle system if it has one.
                          if (_index == 0)
                              this.GetSoundManager().PlayClip("PassengerUnlockCharacterAppear");
                          var particle = GetComponentInChildren<ParticleSystem>();
                          if (particle != null)
                          {
                              particle.Play();
                          }
                      });
            }

            var button = GetComponent<Button>();
            if (button != null)
            {
                // The button is active only when the portrait is visible, so a locked passenger's
                // bio cannot be opened.
                button.enabled = _passenger.enabled;
                // The listener is set on every enable; SafeAddListenerWithTap replaces the one of
                // the last enable, so a tap opens one popup.
                button.SafeAddListenerWithTap(() => 
                    this.GetScreenManager().ShowPopup<BioPopup>()
                        .Init(_unlockVariationId, _unlockColorId, null));
            }
        }
    }
}
