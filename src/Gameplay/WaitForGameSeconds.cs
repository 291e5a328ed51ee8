/*
 * Coroutine yield that waits on session elapsed time, which only advances while running, so pauses
 * extend the wait; e.g. elapsed 10 with delay 3 waits until 13.
 */
using System;
using UnityEngine;

namespace Valdaro.Gameplay
{
	public class WaitForGameSeconds : CustomYieldInstruction
	{
		private readonly float _targetTime;
		private IStageSession _session;
		private Func<bool> _keepWaitingIfTrue;

		public WaitForGameSeconds(IStageSession session, float delay)
		{
			_session = session;
            _targetTime = session.ElapsedTime + delay;
		}

		public WaitForGameSeconds(IStageSession session, float delay, Func<bool> keepWaitingIfTrue) : this(session, delay)
		{
			_keepWaitingIfTrue = keepWaitingIfTrue;
		}

		public WaitForGameSeconds(IStageSession session, float delay, float minRemainingTime) : this(session, delay)
		{
			// Waiting ends early once the remaining countdown is at or below minRemainingTime.
			_keepWaitingIfTrue = () => session.RemainingTimeInSeconds > minRemainingTime;
	    }

		public override bool keepWaiting
		{
			get
			{
				if (_keepWaitingIfTrue == null) return _session.ElapsedTime < _targetTime;
				// With a condition, waiting stops when either the target time is reached or the
				// condition turns false.
				return _session.ElapsedTime < _targetTime && _keepWaitingIfTrue();
			}
		}
	}
}
