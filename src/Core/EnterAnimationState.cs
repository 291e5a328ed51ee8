namespace Valdaro.Core
{
	/// <summary>
	/// How a passenger was moving when it started boarding.
	/// </summary>
	public enum EnterAnimationState
	{
		EnterFromWalking, EnterFromStanding, EnterFromRunning
	}
}
