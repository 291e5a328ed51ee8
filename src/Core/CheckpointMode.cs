namespace Valdaro.Core
{
	/// <summary>
	/// Where the game stores the checkpoint a player resumes from.
	/// </summary>
	public enum CheckpointMode
	{
		Disabled, StartOfObjective, StartOfStage
	}
}
