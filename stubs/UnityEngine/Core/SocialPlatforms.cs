// Stand-in for the Unity engine: the leaderboard time scope of UnityEngine.SocialPlatforms.
namespace UnityEngine.SocialPlatforms
{
    public enum TimeScope
    {
        Today,
        Week,
        AllTime
    }
}
