/*
 * Fades the volume of the celebration sound effects by how high the first celebration passenger
 * sits on screen, then fades them out once the end-of-level gift is collected. Start sends each
 * passenger's audio into the assigned mixer group and hooks a flag to the gift event. It then
 * starts a coroutine that sets the exposed mixer parameter once per second until that flag is set.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Fox;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Visuals
{
  public class EndSection : FoxBase
  {
    [UsedImplicitly]
    [SerializeField]
    UnityEngine.Audio.AudioMixer _mixer;

    [UsedImplicitly]
    [SerializeField]
    UnityEngine.Audio.AudioMixerGroup _endSectionGroup;

    [UsedImplicitly]
    [SerializeField]
    List<CelebrationPassenger> _celebrationPassengers;

    const string EndSectionSfxVolume = "EndSectionSfxVolume";
    const int MutedValue = -80;
    bool _hasFinished;

    [UsedImplicitly]
    void Start()
    {
      foreach (var passenger in _celebrationPassengers) {
        passenger.Setup(_endSectionGroup);
      }

      // Setting _hasFinished ends the polling loop at its next check, so the fade-out starts at
      // most one second after the gift is collected.
      this.GetGameManager().EndOfLevelGiftCollected += () => _hasFinished = true;
      StartCoroutine<Gameplay.IStageSession>((session) => AdjustVolumeAsync(session), this.GetGameManager().StageSession);
    }

    IEnumerator AdjustVolumeAsync(Gameplay.IStageSession session)
    {
      // First() throws on an empty list, so at least one passenger must be assigned.
      var visual = _celebrationPassengers.First().transform;
      var cam = session.GameCamera.Camera;

      while (!_hasFinished) {
        var screenPosY = cam.WorldToViewportPoint(visual.position).y;
        // Only the part of the screen above the middle counts: a viewport y of 0.5 or lower gives
        // a factor of 1, y 0.75 gives 0.75, and y 1 or higher gives 0. The factor is then remapped
        // onto the range from MutedValue to 0.
        var dist = Mathf.Clamp01(screenPosY - 0.5f);
        var factor = 1 - dist;
        var volume = FoxUtilities.RemapValue(factor, 0, 1, MutedValue, 0);
        _mixer.SetFloat(EndSectionSfxVolume, volume);

        yield return new WaitForSeconds(1);
      }

      // Once the loop ends, a 1.5 second tween down to MutedValue silences the group.
      _mixer.DOSetFloat(EndSectionSfxVolume, MutedValue, 1.5f);
    }

    [UsedImplicitly]
    void Reset()
    {
      // Unity calls Reset in the editor when the component is added or reset, so the list fills
      // with every CelebrationPassenger found under this object.
      _celebrationPassengers = GetComponentsInChildren<CelebrationPassenger>().ToList();
    }
  }
}
