namespace Valdaro.Core
{
	/// <summary>
	/// Why an objective was failed.
	/// </summary>
	public enum FailReason
	{
		TooManyDead, ThrustDepleted, TimeDepleted
	}
}
