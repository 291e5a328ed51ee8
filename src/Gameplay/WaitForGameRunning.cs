/*
 * Coroutine yield that waits only while the session is Paused; any other state, including Done or
 * GameOver, ends it.
 */
using UnityEngine;

namespace Valdaro.Gameplay
{
	public class WaitForGameRunning : CustomYieldInstruction
	{
		private IStageSession _session;
		public WaitForGameRunning(IStageSession session)
		{
			_session = session;
		}

        public override bool keepWaiting
        {
            get { return _session.State == SessionState.Paused; }
        }
	}
}
