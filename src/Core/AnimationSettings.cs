/*
 * Holds inspector-edited lists of integer clip indices for seven animation situations: leaving a
 * lift, celebrating, idling, dying, and entering from standing, walking or running. Each getter
 * hands out the stored list itself, so a caller that adds or removes entries changes these
 * settings.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

namespace Valdaro.Core
{
	[System.Serializable]
	public class AnimationSettings 
	{
		/// <summary>
		/// Nothing in this class creates the lists; they come only from Unity serialization.
		/// </summary>
		[UsedImplicitly,SerializeField]
		private List<int> _liftExitClips;

		[UsedImplicitly,SerializeField]
		private List<int> _celebrationClips;

		[UsedImplicitly,SerializeField]
		private List<int> _idleClips;
		
		[UsedImplicitly,SerializeField]
		private List<int> _dyingClips;
		
		[UsedImplicitly,SerializeField]
		private List<int> _enterFromStandingClips;
		
		[UsedImplicitly,SerializeField]
		private List<int> _enterFromWalkingClips;
		
		[UsedImplicitly,SerializeField]
		private List<int> _enterFromRunningClips;

		public List<int> LiftExitClips
		{
			get
			{
				return _liftExitClips;
			}
		}

		public List<int> CelebrationClips
		{
			get
			{
				return _celebrationClips;
			}
		}

		public List<int> DyingClips
		{
			get
			{
				return _dyingClips;
			}
		}

		public List<int> IdleClips
		{
			get
			{
				return _idleClips;
			}
		}

		public List<int> EnterFromStandingClips
		{
			get
			{
				return _enterFromStandingClips;
			}
		}

		public List<int> EnterFromWalkingClips
		{
			get
			{
				return _enterFromWalkingClips;
			}
		}

		public List<int> EnterFromRunningClips
		{
			get
			{
				return _enterFromRunningClips;
			}
		}
	}

}
