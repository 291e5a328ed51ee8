// Stand-in for the Unity engine: ParticleSystem. Nothing is simulated: it keeps its playing state and its
// main module's values; particles exist only when Emit adds them (how a test feeds the game's particle
// listeners), and they stay.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        private readonly List<Particle> _particles = new List<Particle>();
        [SerializeField] private bool _prewarm;
        [SerializeField] private Color _startColor = Color.white;

        [NonSerialized] private bool _isPlaying;

        public bool isPlaying => _isPlaying;
        public int particleCount => _particles.Count;
        public MainModule main => new MainModule(this);

        public void Play(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system._isPlaying = true;
            }
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var system in Systems(withChildren))
            {
                system._isPlaying = false;
            }
        }

        public void Emit(int count)
        {
            for (var i = 0; i < count; i++)
            {
                // Each added particle is a default struct with zero velocity, while Unity's Emit
                // gives particles the start speed and shape direction of the system's modules.
                _particles.Add(new Particle());
            }
        }

        public int GetParticles(Particle[] particles)
        {
            var count = Math.Min(particles.Length, _particles.Count);
            _particles.CopyTo(0, particles, 0, count);
            return count;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public bool prewarm
            {
                get => _system._prewarm;
                set => _system._prewarm = value;
            }

            public Color startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }

        public struct Particle
        {
            public Vector3 velocity { get; }
        }
    }
}
