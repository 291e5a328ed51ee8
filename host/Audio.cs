/*
 * Holds the name lists for each group of sounds and builds clip dictionaries from them. Each
 * dictionary gets one ExtendedAudioClip per name, with its clip fetched by that name through
 * Ui.Art. The shared mixer is loaded on first use and cached for later calls.
 */
using System.Linq;
using Fox.Helpers;
using UnityEngine;
using UnityEngine.Audio;
using Valdaro.Visuals;

namespace Valdaro.Host
{
	/// <summary>
	/// The sound assets the scenes point at: one mixer and a blank clip under every name the code plays.
	/// </summary>
	public static class Audio
	{
		public static readonly string[] ClipNames =
		{
			"ArrowDownPress", "ArrowRelease", "ArrowUpPress", "ButtonBackTap", "CarparkCarRampDrive", "Checkpoint", "ClappingMultiple",
			"CoinCountUp", "CoinCountUpEnd", "CoinCountUpSingle", "CoinStoreOpen", "CounterUp", "CounterUpEnd", "CutSceneFinal",
			"DailyGiftClaim", "DailyGiftOpen", "GiftClaim", "GiftCollect", "GiftReveal", "GiftRotating", "LifeHeartBeat",
			"LiftSelectorSwipe", "LiftTransitionLiftAttributesIn", "LiftTransitionLiftsIn", "LiftTransitionPlayIn",
			"MainMenuIconsAppear", "MainMenuPlay", "ObjectiveCompleteBadgeAppear", "ObjectiveCompleteLastBadgeAppear",
			"ObjectivePopUpHeartAppear1", "ObjectivePopUpHeartAppear2", "ObjectivePopUpHeartAppear3", "ObjectivePopUpHeartAppear4",
			"ObjectivePopUpHeartAppear5", "ObjectivePopUpValdaroAppear1", "ObjectivePopUpValdaroAppear2", "ObjectivePopUpValdaroAppear3",
			"ObjectivePopUpValdaroAppear4", "ObjectivePopUpValdaroAppear5", "PassengerDropOff_1", "PassengerDropOff_2",
			"PassengerDropOff_2Complete", "PassengerDropOff_3", "PassengerDropOff_3Complete", "PassengerDropOff_4",
			"PassengerDropOff_4Complete", "PassengerTimerExpiry", "PassengerUnlockCharacterAppear", "PassengerUnlockHeadingAppear",
			"PauseQuit", "PlayOnHeartFill", "PopUpClose", "PopUpOpen", "Rewind", "ScoreScoreIn", "ScoreScoreOut", "ShareMilestoneFloor",
			"StageCompleteFireworks", "StageCompleteFireworksDull", "StageCompleteGiftOpen", "StageCompleteGiftSpin",
			"StageCompleteScoreCountUp", "StageCompleteScoreCountUpEnd", "StageCompleteScoreCountUpFinalScore",
			"StageCompletedHeadingAppear", "StageCompletedLiftsAppear", "SubwayTrainFast", "SubwayTrainSlow", "TimerCountUp",
			"TimerCountdown", "TowerProgress", "TransitionZoomIn", "TransitionZoomOut", "TutorialUpArrow", "TutorialWave",
			"UnPauseCountdown", "UpgradeCapacity", "UpgradeSpeed"
		};

		/// <summary>
		/// "CutSceneFinal" is also in ClipNames. Each list goes into its own dictionary, so the two
		/// entries do not clash; Scenes builds this list with loop set to true.
		/// </summary>
		public static readonly string[] MusicNames = { "MainMenuTheme", "Tutorial", "InGameTwo", "InGameThree", "CutSceneFinal" };

		public static readonly string[] StingerNames = { "GameOver", "GameOverMenu", "StageCompleteProgressToGift", "TowerReveal", "TutorialIntro" };

		public static readonly string[] LiftClipNames = { "ThrustUp", "Idle", "Arrive" };

		public static readonly string[] PassengerClipNames = { "Explode1", "Explode2" };

		private static AudioMixer _mixer;

		/// <summary>
		/// This uses Unity's overloaded null check, so a destroyed mixer counts as null and is
		/// loaded again rather than returned.
		/// </summary>
		public static AudioMixer Mixer => _mixer != null ? _mixer : (_mixer = Ui.Art<AudioMixer>("Main"));

		/// <summary>
		/// All entries share the one loop flag. An empty names array gives an empty dictionary, and
		/// a repeated name gives a repeated entry, since nothing here checks for duplicates.
		/// </summary>
		public static AudioClipDictionary Clips(string[] names, bool loop = false)
		{
			var clips = new AudioClipDictionary();
			// The dictionary's private "_clips" field is set by reflection. Placeholders.Set
			// searches base types for it and throws MissingFieldException if the field is absent.
			Placeholders.Set(clips, "_clips", names.Select(name => new ExtendedAudioClip { Name = name, Clip = Ui.Art<AudioClip>(name), Loop = loop }).ToList());
			return clips;
		}
	}
}
