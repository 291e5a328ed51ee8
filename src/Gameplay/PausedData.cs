namespace Valdaro.Gameplay
{
    /// <summary>
    /// Sent when the game pauses; UsePausePanel tells whether the pause screen should show.
    /// </summary>
    public class PausedData
    {
        public PausedData(IStageSession session, bool usePausePanel)
        {
            UsePausePanel = usePausePanel;
        }

        public bool UsePausePanel { get; private set; }
    }
}
