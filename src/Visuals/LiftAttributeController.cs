/*
 * Shows one speed-change icon with fades. A multiplier below 1 picks the attribute with Id "Snail"
 * and anything else picks "Lightning". When no change is active, every visible icon fades out.
 * Setup hides all icons, and HandleSpeedChanges then treats an image's active state as "showing",
 * so an icon counts as visible until its 0.35 second fade-out completes.
 */
using System;
using System.Linq;
using DG.Tweening;
using Fox;
using Fox.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Valdaro.Visuals
{
  public class LiftAttributeController : FoxBase
  {
    [UsedImplicitly]
    [SerializeField]
    Attribute[] _attributes;

    public void Setup()
    {
      foreach (var attribute in _attributes) {
        attribute.Image.gameObject.SetActive(false);
      }
    }

    public void HandleSpeedChanges(bool hasAnyChangeActive, float speedMultiplier)
    {
      if (!hasAnyChangeActive) {
        foreach (var attribute in _attributes) {
          if (attribute.Image.gameObject.activeSelf) {
            attribute.Image.DOKill();
            attribute.Image.DOFade(0, 0.35f).OnComplete(() => attribute.Image.gameObject.SetActive(false));
          }
        }

        return;
      }

      // A multiplier of exactly 1 with a change active counts as Lightning.
      var id = speedMultiplier < 1 ? "Snail" : "Lightning";
      var newAtt = _attributes.FirstOrDefault(t => t.Id == id);

      // The array must contain both ids; a missing one throws here.
      if (newAtt == null) {
        throw new ArgumentException(string.Format("Unknown SpeedMultiplierAttribute ID: {0}", id));
      }

      // During a crossfade two icons can be active, and the first in array order is taken as the
      // old one.
      var oldAtt = _attributes.FirstOrDefault(a => a.Image.gameObject.activeSelf);

      if (oldAtt != null) {
        // The same icon already showing stays; a fade-out it may still be in is turned back.
        if (oldAtt != newAtt) {
          oldAtt.Image.DOKill();
          oldAtt.Image.DOFade(0, 0.35f).OnComplete(() => oldAtt.Image.gameObject.SetActive(false));
          // Alpha is zeroed before the image is activated so the new icon fades in from invisible
          // rather than flashing at full opacity.
          newAtt.Image.SetAlpha(0);
          newAtt.Image.gameObject.SetActive(true);
          newAtt.Image.DOFade(1, 0.35f);
        } else {
          newAtt.Image.DOKill();
          newAtt.Image.DOFade(1, 0.35f);
        }
      } else {
        newAtt.Image.SetAlpha(0);
        newAtt.Image.gameObject.SetActive(true);
        newAtt.Image.DOFade(1, 0.35f);
      }
    }

    [Serializable]
    public class Attribute
    {
      public string Id;
      public Image Image;
    }
  }
}
