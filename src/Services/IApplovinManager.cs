namespace Valdaro.Services
{
    /// <summary>
    /// Marks the AppLovin SDK manager; callers need no members of it.
    /// </summary>
    public interface IApplovinManager
    {
    }
}
