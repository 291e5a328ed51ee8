using System.Collections.Generic;
using Fox;
using Fox.Helpers;
using JetBrains.Annotations;
using Valdaro.Core;
using UnityEngine;

namespace Valdaro.Gameplay
{
	/// <summary>
	/// The pooled character model of a passenger: its animator, renderers, props, effects, sounds
	/// and animation choices. It sits on the model root next to the Animator.
	/// </summary>
	public class PassengerVisualComponent : PoolableFoxBase
	{
		[UsedImplicitly, SerializeField]
		private Animator _animator;
		[UsedImplicitly, SerializeField]
		private List<Renderer> _tintRenderers;
		[UsedImplicitly, SerializeField]
		private Renderer _topMostRenderer;
		[UsedImplicitly, SerializeField]
		private bool _useTint = true;
		[UsedImplicitly, SerializeField]
		private Texture _texture;
		[UsedImplicitly, SerializeField]
		private List<GameObject> _props;
		[UsedImplicitly, SerializeField]
		private GameObject _runningParticles;
		[UsedImplicitly, SerializeField]
		private GameObject _deathParticles;
		[UsedImplicitly, SerializeField]
		private Vector3 _seatOffset;
		[UsedImplicitly, SerializeField]
		private bool _faceCameraInLift = true;
		[UsedImplicitly, SerializeField]
		private AnimationSettings _animationSettings;
		[UsedImplicitly, SerializeField]
		private AnimationSetupLibrary _animationLibrary;
		[UsedImplicitly, SerializeField]
		private AudioClipDictionary _clips;
		/// <summary>
		/// Without sources the model plays no sounds and SourcePool stays null.
		/// </summary>
		[UsedImplicitly, SerializeField]
		private AudioSource[] _sources;

		private AudioSourcePool _sourcePool;

		public Animator Animator => _animator;
		public List<Renderer> TintRenderers => _tintRenderers;
		public Renderer TopMostRenderer => _topMostRenderer;
		public bool UseTint => _useTint;
		public Texture Texture => _texture;
		public IEnumerable<GameObject> Props => _props;
		public GameObject RunningParticles => _runningParticles;
		public GameObject DeathParticles => _deathParticles;
		public Vector3 SeatOffset => _seatOffset;
		public bool FaceCameraInLift => _faceCameraInLift;
		public AnimationSettings AnimationSettings => _animationSettings;
		public AnimationSetupLibrary AnimationLibrary => _animationLibrary;
		public AudioClipDictionary Clips => _clips;
		public AudioSourcePool SourcePool => _sourcePool;

		[UsedImplicitly]
		private void Awake()
		{
			if (_sources == null || _sources.Length == 0)
			{
				return;
			}
			_sourcePool = new AudioSourcePool(gameObject, _sources);
			_clips.Init(_sourcePool.GetSource);
		}

		/// <summary>
		/// Null when the model has no sound sources.
		/// </summary>
		public AudioSource PlayClip(string clipName)
		{
			return _sourcePool == null ? null : _clips.SafePlayClip(clipName, 0);
		}
	}
}
