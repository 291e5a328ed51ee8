/*
 * ShowAd answers through a callback with the session and Unity's ShowResult; isRewardVideo
 * defaults to true.
 */
using Valdaro.Gameplay;

namespace Valdaro.Services
{
    public interface IAdsManager
    {
        void ShowAd(IStageSession session, System.Action<IStageSession, UnityEngine.Advertisements.ShowResult> callback, bool isRewardVideo = true);
    }
}
