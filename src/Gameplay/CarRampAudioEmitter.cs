/*
 * Plays the car ramp clip panned fully left, then tweens its stereo pan to fully right over one
 * second.
 */
namespace Valdaro.Gameplay
{
    public class CarRampAudioEmitter : ParticleSystemAudioEmitter
    {
        protected override void PlaySFX()
        {
            var audioSource = SoundManager.PlayClipWithPan( "CarparkCarRampDrive" , -1.0f);
            DG.Tweening.DOTween.To(()=>audioSource.panStereo, value => audioSource.panStereo = value
                                       , 1, 1);
        }
    }
}
