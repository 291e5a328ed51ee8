using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fox;
using Fox.Services;
using Valdaro.Services;
using Valdaro.UI;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Finds the scene's services for any caller (components and plain classes alike). A service
/// is the first live component that implements the asked type; the result is cached until that
/// component is destroyed. Every getter returns null while its service is not in the scene.
/// </summary>
public static class ServiceExtensions
{
    private static readonly Dictionary<Type, Object> _services = new Dictionary<Type, Object>();

    public static IGameManager GetGameManager(this object caller) => Find<IGameManager>();

    public static ISoundManager GetSoundManager(this object caller) => Find<ISoundManager>();

    public static ICoinManager GetCoinManager(this object caller) => Find<ICoinManager>();

    public static ValdaroScreenManager GetScreenManager(this object caller) => Find<ValdaroScreenManager>();

    public static IAdsManager GetAdsManager(this object caller) => Find<IAdsManager>();

    public static AnalyticsManager GetAnalyticsManager(this object caller) => Find<AnalyticsManager>();

    public static ITutorialManager GetTutorialManager(this object caller) => Find<ITutorialManager>();

    public static IStageVisualsHandler GetStageVisualsHandler(this object caller) => Find<IStageVisualsHandler>();

    public static IObjectPoolHandler GetPoolHandler(this object caller) => Find<IObjectPoolHandler>();

    public static IStoreService GetStoreService(this object caller) => Find<IStoreService>();

    public static INotificationManager GetNotificationManager(this object caller) => Find<INotificationManager>();

    public static ILocalNotificationsService GetLocalNotificationsHandler(this object caller) => Find<ILocalNotificationsService>();

    public static IPushService GetPushService(this object caller) => Find<IPushService>();

    public static IFacebookService GetFacebookService(this object caller) => Find<IFacebookService>();

    public static ILeaderboardManager GetLeaderboardManager(this object caller) => Find<ILeaderboardManager>();

    public static ILeaderboardService GetExternalLeaderboardService(this object caller) => Find<ExternalLeaderboardHandler>();

    public static IAppServices GetAppServices(this object caller) => Find<IAppServices>();

    /// <summary>
    /// Writes data as JSON through AppServices, which decides on encryption itself, so
    /// useReleaseSecurity has no effect.
    /// </summary>
    public static void WriteData(this object caller, FileInfo file, object data, bool useReleaseSecurity = true)
    {
        Find<AppServices>().WriteToFile(data, file);
    }

    /// <summary>
    /// Reads data through AppServices; a missing file gives a new T. Returns true when that
    /// default was created.
    /// </summary>
    public static bool ReadDataOrDefault<T>(this object caller, FileInfo file, out T data, bool useReleaseSecurity) where T : new()
    {
        data = Find<AppServices>().ReadFromFile<T>(file);
        if (data != null)
        {
            return false;
        }
        data = new T();
        return true;
    }

    public static void HandleError(this object caller, int errorCode)
    {
        Debug.LogWarning($"Error {errorCode} reported by {caller}");
    }

    private static T Find<T>() where T : class
    {
        if (_services.TryGetValue(typeof(T), out var cached) && cached != null)
        {
            return cached as T;
        }
        var service = Object.FindObjectsOfType<MonoBehaviour>(true).OfType<T>().FirstOrDefault();
        _services[typeof(T)] = service as Object;
        return service;
    }
}
