using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace Fox
{
    /// <summary>
    /// The app's own state that the framework services read.
    /// </summary>
    public interface IAppManager
    {
        int SessionCount { get; }
    }

    /// <summary>
    /// Rating prompt and the save files.
    /// </summary>
    public interface IAppServices
    {
        bool CanAskForRating { get; }

        void ShowRateDialog();

        void RatingDismissed();

        void WriteToFile(object data, FileInfo file);

        T ReadFromFile<T>(FileInfo file);
    }

    public interface IStoreService
    {
        event Action<string, string> OwnedProductConfirmed;

        void Initialize();

        string GetLocalizedPrice(string id);

        void BuyProduct(string id, Action<PurchaseEventArgs> callback = null, Action<Product, PurchaseFailureReason> failedCallback = null);

        void InitiateProductRestore(Action<bool> succeeded);
    }

    /// <summary>
    /// Remote push notifications.
    /// </summary>
    public interface IPushService
    {
        /// <summary>
        /// Title, body, action id and data of a push the player opened.
        /// </summary>
        event Action<string, string, string, IDictionary<string, object>> PushOpened;

        /// <summary>
        /// Title, body and data of a push received while running.
        /// </summary>
        event Action<string, string, IDictionary<string, object>> PushReceived;

        /// <summary>
        /// Player id and push token, once registered.
        /// </summary>
        event Action<string, string> PushIsReady;

        bool HasAcceptedNotifications { get; }

        void SetTag(string tag, object value);

        /// <summary>
        /// The player's answer to the game's own question; on yes the system permission is asked.
        /// </summary>
        void ConfirmPrePermission(bool isAccepted);
    }

    public interface IFacebookUser
    {
        string Id { get; }

        string FirstName { get; }
    }

    public interface IFacebookService
    {
        bool IsLoggedIn { get; }

        IFacebookUser User { get; }

        void Init(Action onSuccess, Action onFail);

        void AskForPublishPermissions();

        IFacebookUser GetFriendById(string userId);

        /// <summary>
        /// Puts the user's profile picture into target once it has loaded.
        /// </summary>
        void WaitForProfileImage(string userId, Image target);
    }

    /// <summary>
    /// Error codes the screens report through HandleError.
    /// </summary>
    public static class ErrorCode
    {
        public const int FbLoginFailed = 2;
    }
}
