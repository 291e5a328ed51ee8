// Stand-in for the VoxelBusters native plug-ins: the utility service (store links) and its
// rate-my-app dialog. The dialog is "shown" by recording its texts; a test answers it with
// AnswerDialog, which calls the responder the game set, as the device's buttons would.
using System;
using UnityEngine;
using VoxelBusters.NativePlugins.Internal;

namespace VoxelBusters.NativePlugins
{
    public interface IRateMyAppDelegate
    {
        bool CanShowRateMyAppDialog();
        void OnBeforeShowingRateMyAppDialog();
    }

    public interface IRateMyAppEventResponder
    {
        void OnRemindMeLater();
        void OnRate();
        void OnDontShow();
    }

    public class Utility
    {
        public RateMyApp RateMyApp { get; } = new RateMyApp();

        public void OpenStoreLink(string applicationId)
        {
            string url = Application.platform == RuntimePlatform.IPhonePlayer
                ? "itms-apps://itunes.apple.com/app/id" + applicationId
                : "market://details?id=" + applicationId;
            Application.OpenURL(url);
        }
    }

    public class RateMyApp
    {
        public enum Choice
        {
            Rate,
            RemindMeLater,
            DontShow
        }

        public IRateMyAppDelegate Delegate { get; set; }

        public IRateMyAppEventResponder CustomEventResponder { get; set; }

        /// <summary>Texts of the dialog on screen (message, then the three buttons), or null when none is shown.</summary>
        public string[] ShownDialog { get; private set; }

        public void AskForReviewNow()
        {
            if (ShownDialog != null || (Delegate != null && !Delegate.CanShowRateMyAppDialog()))
            {
                return;
            }

            Delegate?.OnBeforeShowingRateMyAppDialog();
            RateMyAppSettings texts = NPSettings.Utility.RateMyApp;
            ShownDialog = new[] { texts.Message, texts.RateItButtonText, texts.RemindMeLaterButtonText, texts.DontAskButtonText };
        }

        /// <summary>Presses one of the buttons of the shown dialog (test entry).</summary>
        public void AnswerDialog(Choice choice)
        {
            if (ShownDialog == null)
            {
                throw new InvalidOperationException("No rate dialog is shown.");
            }

            ShownDialog = null;
            switch (choice)
            {
                case Choice.Rate:
                    CustomEventResponder?.OnRate();
                    NPBinding.Utility.OpenStoreLink(Application.identifier);
                    break;
                case Choice.RemindMeLater:
                    CustomEventResponder?.OnRemindMeLater();
                    break;
                default:
                    CustomEventResponder?.OnDontShow();
                    break;
            }
        }
    }
}
