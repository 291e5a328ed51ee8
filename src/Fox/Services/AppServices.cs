/*
 * Connects the app to the native rate-my-app plugin and to disk. Whether a rating prompt may
 * appear depends on a queued notification collection looked up by the app manager's session count.
 * The object registers itself as that plugin's delegate and event responder, and records each
 * answer back into the collection and to analytics. It also opens the platform store page, and
 * writes or reads JSON files that are encrypted with the serialized key and vector, except in the
 * editor or in debug builds. Awake must run before any prompt or file call, because it builds the
 * serializer settings, the notification collection and the app manager reference those paths use.
 */
using System;
using System.IO;
using Fox;
using Fox.Helpers;
using Valdaro.Core;
using Newtonsoft.Json;
using I2.Loc;
using JetBrains.Annotations;
using UnityEngine;
using VoxelBusters.NativePlugins;
using VoxelBusters.NativePlugins.Internal;

namespace Fox.Services
{
    public class AppServices : Singleton<AppServices>, IAppServices, IRateMyAppDelegate, IRateMyAppEventResponder
    {
        /// <summary>
        /// Key that Awake reads through FoxBase.GetPlayerPrefsBool. While the stored flag is true,
        /// CanAskForRating stays false.
        /// </summary>
        private const string HasRatedAppKey = "HasRatedAppKey";

        [UsedImplicitly]
        [SerializeField]
        private LogHelper _logger = LogHelper.CreateDefaults("AppServices");
        [UsedImplicitly]
        [SerializeField]
        private QueuedNotificationCollection _rateAppNotifications;

        /// <summary>
        /// Key and vector passed to every Encrypter built here. The public properties can replace
        /// them, and the next read or write uses the new values.
        /// </summary>
        [SerializeField]
        private byte[] _encryptionKeys;
        [SerializeField]
        private byte[] _encryptionVector;

        private bool _hasRated;
        private IAppManager _appManager;
        private JsonSerializerSettings _serializerSettings;
        
        /// <summary>
        /// Editor and debug builds store plain JSON, and other builds store encrypted text.
        /// ReadFromFile applies the same switch, so a file must be read in the same mode it was
        /// written in.
        /// </summary>
        private bool IsDevMode => Application.isEditor || Debug.isDebugBuild;

        public bool CanAskForRating
        {
            get
            {
                // A recorded rating blocks any further prompt, whatever notifications are queued.
                if (_hasRated)
                {
                    return false;
                }
                
                // Only a non-null notification for the current session count permits the prompt.
                // With none queued for that count, the answer is false.
                QueuedNotification rateNotification = _rateAppNotifications.GetNotification(_appManager.SessionCount);
                return rateNotification != null;
            }
        }

        public byte[] EncryptionKeys
        {
            get => _encryptionKeys;
            set => _encryptionKeys = value;
        }
        public byte[] EncryptionVector
        {
            get => _encryptionVector;
            set => _encryptionVector = value;
        }

        private void Awake()
        {
            // Indented output with null members omitted. Only WriteToFile uses these settings;
            // ReadFromFile deserializes with Json.NET defaults.
            _serializerSettings = new JsonSerializerSettings() { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore };
            // The serialized reference is replaced by LoadOrCreate's result, and every later
            // lookup uses that instance.
            _rateAppNotifications = QueuedNotificationCollection.LoadOrCreate(_rateAppNotifications);
            _hasRated = FoxBase.GetPlayerPrefsBool(HasRatedAppKey);
            _appManager = FoxBase.GetInterface<IAppManager>();
            _logger.LogDebug("Rate my app status: " + _rateAppNotifications);
        }

        private void Start()
        {
            // Setting this object as both delegate and custom event responder is what lets the
            // plugin call the dialog hooks and answer methods of this class.
            NPBinding.Utility.RateMyApp.Delegate = this;
            NPBinding.Utility.RateMyApp.CustomEventResponder = this;
        }

        public void ShowRateDialog()
        {
            // Returns without a word when the user has rated already or when nothing is queued for
            // this session.
            if (!CanAskForRating)
            {
                return;
            }

            NPBinding.Utility.RateMyApp.AskForReviewNow();
        }

        public bool CanShowRateMyAppDialog()
        {
            // The plugin is always allowed to show the dialog. The real gate is CanAskForRating,
            // checked earlier in ShowRateDialog.
            return true;
        }

        public void OnBeforeShowingRateMyAppDialog()
        {
            // The dialog texts are copied from the localization tables just before each showing,
            // so they follow the current language.
            NPSettings.Utility.RateMyApp.Message = ScriptLocalization.Popups.NativeHelpSupport;
            NPSettings.Utility.RateMyApp.DontAskButtonText = ScriptLocalization.Popups.QuitGameCancelButton;
            NPSettings.Utility.RateMyApp.RateItButtonText = ScriptLocalization.Popups.NativeRateOK;
            NPSettings.Utility.RateMyApp.RemindMeLaterButtonText = ScriptLocalization.Popups.NativeRateRemindMeLater;
        }

        public void RatingDismissed()
        {
            QueuedNotification rateNotification = _rateAppNotifications.GetNotification(_appManager.SessionCount);
            // A dismissal consumes the pending notification with both flags false. When nothing is
            // queued for the session, nothing is consumed.
            if (rateNotification != null)
            {
                _rateAppNotifications.ConsumeQueuedNotification(rateNotification, false, false);
            }
        }

        public void OpenAppStore()
        {
            // The Windows editor gets the web store page, and Android and iOS get their store app
            // schemes. Any other platform, other editors included, throws
            // ArgumentOutOfRangeException before any URL is opened.
            string destination = string.Empty;
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                    destination = "https://play.google.com/store/apps/details?id={appId}";
                    break;
                case RuntimePlatform.Android:
                    destination = "market://details?id={appId}";
                    break;
                case RuntimePlatform.IPhonePlayer:
                    destination = "itms-apps://itunes.apple.com/app/{appId}";
                    break;
                default: throw new ArgumentOutOfRangeException();
            }
            // The {appId} placeholder is replaced by the app's bundle identifier.
            string url = destination.Replace("{appId}", Application.identifier);
            Application.OpenURL(url);
        }

        public void WriteToFile(object data, FileInfo file)
        {
            // The encrypter is created even when IsDevMode skips encryption.
            Encrypter encrypter = new Encrypter(EncryptionKeys, EncryptionVector);
            string json = JsonConvert.SerializeObject(data, _serializerSettings);

            var payload = IsDevMode ? json : encrypter.EncryptToString(json);

            // Missing parent folders are created, so the first save into a new directory does not
            // throw. WriteAllText then replaces any existing file.
            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }

            File.WriteAllText(file.FullName, payload);
        }

        public T ReadFromFile<T>(FileInfo file)
        {
            // A missing file yields default(T), which is null for reference types, instead of an
            // exception.
            if (!file.Exists)
            {
                return default;
            }

            var payload = File.ReadAllText(file.FullName);
            Encrypter encrypter = new Encrypter(EncryptionKeys, EncryptionVector);

            string json = IsDevMode ? payload : encrypter.DecryptString(payload);
            
            return JsonConvert.DeserializeObject<T>(json);
        }

        public void OnRemindMeLater()
        {
            // A reminder request is reported to analytics as a decline.
            this.GetAnalyticsManager().ReportAppRate(false);
            
            QueuedNotification rateNotification = _rateAppNotifications.GetNotification(_appManager.SessionCount);
            _rateAppNotifications.ConsumeQueuedNotification(rateNotification, false, false);
        }

        public void OnRate()
        {
            Debug.Log("rate done");
            this.GetAnalyticsManager().ReportAppRate(true);
            
            QueuedNotification rateNotification = _rateAppNotifications.GetNotification(_appManager.SessionCount);
            // Only the rate answer passes true as the first flag to ConsumeQueuedNotification, and
            // only it reports accepted = true to analytics.
            _rateAppNotifications.ConsumeQueuedNotification(rateNotification, true, false);
        }

        public void OnDontShow()
        {
            this.GetAnalyticsManager().ReportAppRate(false);
            
            QueuedNotification rateNotification = _rateAppNotifications.GetNotification(_appManager.SessionCount);
            // Choosing not to be shown again is handled like a reminder: the decline is reported
            // and the notification is consumed with both flags false.
            _rateAppNotifications.ConsumeQueuedNotification(rateNotification, false, false);
        }
    }
}
