namespace Fox.UI
{
    /// <summary>
    /// What a screen hands to the next one when navigating.
    /// </summary>
    public interface IPanelSubmitResult
    {
    }
}
