/*
 * Plays a passing-train sound for a particle system: the first particle's z speed picks the slow
 * or fast clip, and the stereo pan sweeps from one side to the other.
 */
using DG.Tweening;
using DG.Tweening.Core;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Gameplay
{
	public class TrainAudioEmitter : ParticleSystemAudioEmitter
	{
		[SerializeField, UsedImplicitly] private bool _rightToLeft;

		private ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[1];

		protected override void PlaySFX()
		{
			// Only the first particle is read, into a one-element buffer.
			ParticleSystem.GetParticles(_particles);
			var velocityMagnitude = Mathf.Abs(_particles[0].velocity.z);
			string clip;
			float tweenDuration;
			if (velocityMagnitude < 10f)
			{
				clip = "SubwayTrainSlow";
				tweenDuration = 7;
			}
			else
			{
				clip = "SubwayTrainFast";
				tweenDuration = 3;
			}

			// Pan starts at 1 for right-to-left and -1 otherwise, then after a 2-second delay
			// tweens to the opposite side over 7 or 3 seconds.
			var audioSource = SoundManager.PlayClipWithPan(clip, _rightToLeft ? 1f : -1f);

            DOTween
                .To(() => audioSource.panStereo, value => audioSource.panStereo = value, _rightToLeft ? -1f : 1f, tweenDuration)
                .SetDelay(2);
        }
	}
}
