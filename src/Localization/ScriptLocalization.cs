// The project's generated list of the localization terms that scripts read by name.

namespace I2.Loc
{
	/// <summary>
	/// Each nested class groups the terms of one category, and each property reads the term whose
	/// key is the class name, a slash and the property name, so CoinStore.Coins reads
	/// "CoinStore/Coins". The key string, not the property name, decides what is looked up.
	/// </summary>
	public static class ScriptLocalization
	{
		/// <summary>
		/// Both properties are read-only and have no backing field, so every access makes a fresh
		/// lookup.
		/// </summary>
		public static class CoinStore
		{
			/// <summary>
			/// Nothing is stored, so a caller that keeps the returned string holds the text of the
			/// language active at that moment and must read the property again after a language
			/// change.
			/// </summary>
			public static string Coins => LocalizationManager.GetTranslation("CoinStore/Coins");
			public static string RemoveAds => LocalizationManager.GetTranslation("CoinStore/RemoveAds");
		}

		/// <summary>
		/// Within every category the properties follow the alphabetical order of their names, as
		/// here with TimeDepleted before TooManyDead.
		/// </summary>
		public static class GameOverPanel
		{
			public static string TimeDepleted => LocalizationManager.GetTranslation("GameOverPanel/TimeDepleted");
			public static string TooManyDead => LocalizationManager.GetTranslation("GameOverPanel/TooManyDead");
		}

		/// <summary>
		/// The three StatsSurvivors terms are separate keys, so picking one of them is left to the
		/// caller, which reads whichever property it needs.
		/// </summary>
		public static class GamePanel
		{
			public static string CoinsSubLabel => LocalizationManager.GetTranslation("GamePanel/CoinsSubLabel");
			public static string FeedbackHeadNoLifeLost => LocalizationManager.GetTranslation("GamePanel/FeedbackHeadNoLifeLost");
			public static string RandomFeedback => LocalizationManager.GetTranslation("GamePanel/RandomFeedback");
			public static string StatsFloorReached => LocalizationManager.GetTranslation("GamePanel/StatsFloorReached");
			public static string StatsPassengerDelivered => LocalizationManager.GetTranslation("GamePanel/StatsPassengerDelivered");
			public static string StatsSurvivorsMultipleDeaths => LocalizationManager.GetTranslation("GamePanel/StatsSurvivorsMultipleDeaths");
			public static string StatsSurvivorsNoDead => LocalizationManager.GetTranslation("GamePanel/StatsSurvivorsNoDead");
			public static string StatsSurvivorsOneDead => LocalizationManager.GetTranslation("GamePanel/StatsSurvivorsOneDead");
			public static string YourScore => LocalizationManager.GetTranslation("GamePanel/YourScore");
		}

		/// <summary>
		/// AutFailedIOS is looked up under that exact key, so the property and its key spelling
		/// must stay matched when either is edited.
		/// </summary>
		public static class Leaderboards
		{
			/// <summary>
			/// A changed key string would point this property at another or absent term without any
			/// compile-time error, since the key is a plain string literal.
			/// </summary>
			public static string AutFailedIOS => LocalizationManager.GetTranslation("Leaderboards/AutFailedIOS");
			public static string LoadingScores => LocalizationManager.GetTranslation("Leaderboards/LoadingScores");
			public static string NoConnection => LocalizationManager.GetTranslation("Leaderboards/NoConnection");
			public static string NoScoresYet => LocalizationManager.GetTranslation("Leaderboards/NoScoresYet");
			public static string PrivateProfileHeader => LocalizationManager.GetTranslation("Leaderboards/PrivateProfileHeader");
			public static string PrivateProfileText => LocalizationManager.GetTranslation("Leaderboards/PrivateProfileText");
			public static string SingleScore => LocalizationManager.GetTranslation("Leaderboards/SingleScore");
		}

		/// <summary>
		/// A category with a single term still gets its own nested class, so callers write
		/// ScriptLocalization.PassengerUnlockedPanel.ShareText.
		/// </summary>
		public static class PassengerUnlockedPanel
		{
			public static string ShareText => LocalizationManager.GetTranslation("PassengerUnlockedPanel/ShareText");
		}

		/// <summary>
		/// In the largest category the "Popups/" key prefix must match the class name for every
		/// property below, which is the pattern to keep when a term is added.
		/// </summary>
		public static class Popups
		{
			public static string AdsFailedHead => LocalizationManager.GetTranslation("Popups/AdsFailedHead");
			/// <summary>
			/// This term is read under the key "Popups/AdsTFailedext", exactly as the property is
			/// named.
			/// </summary>
			public static string AdsTFailedext => LocalizationManager.GetTranslation("Popups/AdsTFailedext");
			public static string BioBlueInfo => LocalizationManager.GetTranslation("Popups/BioBlueInfo");
			public static string BioGreenInfo => LocalizationManager.GetTranslation("Popups/BioGreenInfo");
			public static string BioOrangeInfo => LocalizationManager.GetTranslation("Popups/BioOrangeInfo");
			public static string BioPurpleInfo => LocalizationManager.GetTranslation("Popups/BioPurpleInfo");
			public static string BioYellowCarInfo => LocalizationManager.GetTranslation("Popups/BioYellowCarInfo");
			public static string BioYellowForkliftInfo => LocalizationManager.GetTranslation("Popups/BioYellowForkliftInfo");
			public static string CreditsEulaURL => LocalizationManager.GetTranslation("Popups/CreditsEulaURL");
			public static string CreditsPrivacyURL => LocalizationManager.GetTranslation("Popups/CreditsPrivacyURL");
			public static string IAPFailedButton => LocalizationManager.GetTranslation("Popups/IAPFailedButton");
			public static string IAPFailedHead => LocalizationManager.GetTranslation("Popups/IAPFailedHead");
			public static string IAPFailedText => LocalizationManager.GetTranslation("Popups/IAPFailedText");
			public static string IAPSuccessButton => LocalizationManager.GetTranslation("Popups/IAPSuccessButton");
			public static string IAPSuccessHead => LocalizationManager.GetTranslation("Popups/IAPSuccessHead");
			public static string IAPSuccessText => LocalizationManager.GetTranslation("Popups/IAPSuccessText");
			public static string NativeHelpSupport => LocalizationManager.GetTranslation("Popups/NativeHelpSupport");
			public static string NativeRateCancel => LocalizationManager.GetTranslation("Popups/NativeRateCancel");
			public static string NativeRateOK => LocalizationManager.GetTranslation("Popups/NativeRateOK");
			public static string NativeRateRemindMeLater => LocalizationManager.GetTranslation("Popups/NativeRateRemindMeLater");
			public static string QuitGameCancelButton => LocalizationManager.GetTranslation("Popups/QuitGameCancelButton");
			public static string QuitGameHead => LocalizationManager.GetTranslation("Popups/QuitGameHead");
			public static string QuitGameOKButton => LocalizationManager.GetTranslation("Popups/QuitGameOKButton");
			public static string QuitGameUnsavedText => LocalizationManager.GetTranslation("Popups/QuitGameUnsavedText");
			public static string QuitValdaroText => LocalizationManager.GetTranslation("Popups/QuitValdaroText");
			public static string RatePopupCancelButton => LocalizationManager.GetTranslation("Popups/RatePopupCancelButton");
			public static string RatePopupHead => LocalizationManager.GetTranslation("Popups/RatePopupHead");
			public static string RatePopupOKButton => LocalizationManager.GetTranslation("Popups/RatePopupOKButton");
			public static string RatePopupText => LocalizationManager.GetTranslation("Popups/RatePopupText");
			public static string RemoveAdsPopupHead => LocalizationManager.GetTranslation("Popups/RemoveAdsPopupHead");
			public static string RemoveAdsPopupOpenStoreButton => LocalizationManager.GetTranslation("Popups/RemoveAdsPopupOpenStoreButton");
			/// <summary>
			/// The seven ResetUser terms are separate lookups; nothing ties them together beyond
			/// the shared name prefix.
			/// </summary>
			public static string ResetUserButton => LocalizationManager.GetTranslation("Popups/ResetUserButton");
			public static string ResetUserConfirmCancel => LocalizationManager.GetTranslation("Popups/ResetUserConfirmCancel");
			public static string ResetUserConfirmHead => LocalizationManager.GetTranslation("Popups/ResetUserConfirmHead");
			public static string ResetUserConfirmOK => LocalizationManager.GetTranslation("Popups/ResetUserConfirmOK");
			public static string ResetUserConfirmText => LocalizationManager.GetTranslation("Popups/ResetUserConfirmText");
			public static string ResetUserHead => LocalizationManager.GetTranslation("Popups/ResetUserHead");
			public static string ResetUserText => LocalizationManager.GetTranslation("Popups/ResetUserText");
			public static string TopFloorRecordHeadFloor => LocalizationManager.GetTranslation("Popups/TopFloorRecordHeadFloor");
			public static string TopFloorRecordShareFloor => LocalizationManager.GetTranslation("Popups/TopFloorRecordShareFloor");
			public static string TopFloorShareSheetText => LocalizationManager.GetTranslation("Popups/TopFloorShareSheetText");
		}

		/// <summary>
		/// Like every category, this class is static and nested, so it needs no instance and keeps
		/// no state between reads.
		/// </summary>
		public static class StageCompletedPanel
		{
			/// <summary>
			/// The returned string is whatever LocalizationManager gives for the key at the time of
			/// the call; this class adds no fallback text of its own.
			/// </summary>
			public static string StageCompleted => LocalizationManager.GetTranslation("StageCompletedPanel/StageCompleted");
		}
	}
}
