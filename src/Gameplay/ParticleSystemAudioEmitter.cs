/*
 * Plays a sound each time its particle system emits new particles while the emitter is vertically
 * on screen; subclasses choose the sound in PlaySFX. Game manager events toggle playback: pause,
 * game over and stage completion turn it off, and unpause, restart and stage load turn it on.
 */
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Gameplay
{
    public abstract class ParticleSystemAudioEmitter : MonoBehaviour
    {
        int _numberOfParticles;

        bool _enabled = true;
        
        Camera _camera;

        protected ParticleSystem ParticleSystem;
        protected Services.ISoundManager SoundManager;

        void Start()
        {
            ParticleSystem = GetComponent<ParticleSystem>();
            SoundManager = this.GetSoundManager();
            _camera = this.GetGameManager().Session.GameCamera.Camera;

            var gameManager = this.GetGameManager();
            gameManager.Paused += (o) => _enabled = false;
            gameManager.UnPaused += () => _enabled = true;
            gameManager.GameOver += (o) => _enabled = false;
            gameManager.SessionRestarted += (o) => _enabled = true;
            gameManager.StageLoaded += (o) => _enabled = true;
            gameManager.StageCompleted += (o) => _enabled = false;
        }

        void Update()
        {
            // Example: 3 particles last frame and 5 now triggers one sound.
            if (_enabled && ParticleSystem.particleCount > _numberOfParticles)
            {
                // The vertical screen position divided by screen height, so 0 to 1 means on screen
                // vertically.
                var screenY = _camera.WorldToScreenPoint(transform.position).y / Screen.height;
                if (screenY >= 0 && screenY <= 1) PlaySFX();
            }

            // Recorded every frame, even while disabled, so particles emitted during a pause
            // trigger nothing afterwards.
            _numberOfParticles = ParticleSystem.particleCount;
        }

        protected abstract void PlaySFX();
    }
}
