/*
 * Base component for lift effect sets: it exposes the serialized Animator and leaves the
 * gift-reveal effect to subclasses.
 */
using Fox;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Visuals
{
  public abstract class LiftSpecialEffects : FoxBase
  {
    [UsedImplicitly]
    [SerializeField]
    Animator _animator;

    public abstract void ShowGiftRevealEffect();

    public Animator Animator { get { return _animator; } }
  }
}
