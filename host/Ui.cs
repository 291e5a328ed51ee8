using System;
using System.Collections.Generic;
using System.Linq;
using Fox.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.UI;
using Valdaro.Visuals;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Host
{
	/// <summary>
	/// The Main scene's canvas: the screen manager with every screen and popup of the game, and the prefabs they instantiate.
	/// </summary>
	public static class Ui
	{
		public static void Build(GameObject go, GameObject lifts, GameObject placementDummy, Camera camera)
		{
			go.AddComponent<RectTransform>();
			var canvas = go.AddComponent<Canvas>();
			canvas.worldCamera = camera;
			go.AddComponent<CanvasGroup>();
			Create("EventSystem", go.transform).AddComponent<EventSystem>();
			var screens = go.AddComponent<ValdaroScreenManager>();
			var scroller = lifts.AddComponent<LiftScroller>();
			Set(scroller, "_scrollRoot", lifts.transform);
			Fill(scroller);
			Set(screens, "_liftScroller", scroller);
			Set(screens, "_placementDummy", placementDummy.transform);
			Set(screens, "_debugSkipColor", new Color(1f, 0.5f, 0.5f));

			var types = typeof(ValdaroScreenManager).Assembly.GetTypes()
				.Where(t => !t.IsAbstract && t.Namespace == typeof(ValdaroScreenManager).Namespace && (typeof(ScreenBase).IsAssignableFrom(t) || typeof(PopupBase).IsAssignableFrom(t)));
			foreach (var type in types)
			{
				var screen = Create(type.Name, go.transform);
				screen.SetActive(false);
				Fill(screen.AddComponent(type));
			}
			Fill(screens);
		}

		/// <summary>
		/// A popup whose code adds no back listener: its back button's OnClick, set in the scene, hides it.
		/// </summary>
		private static void HideOnBack(PopupBase popup)
		{
			popup.BackButton.onClick.AddListener(() => popup.Hide(true));
		}

		/// <summary>
		/// What each screen's hierarchy holds beyond its own references: the parents, siblings and lists its code reads.
		/// </summary>
		public static void RegisterDesigns()
		{
			Design<HUDPanel>(hud =>
			{
				Also<CanvasGroup>(Parent(hud, "_pauseButton"));
				foreach (var trigger in new[] { "_upButton", "_downButton" })
				{
					Also<CanvasGroup>(Field(hud, trigger));
					Also<Button>(Field(hud, trigger));
				}
				Also<HorizontalLayoutGroup>(Field(hud, "_steeringButtonsRect"));
				Also<CanvasGroup>(Field(hud, "_gameOverImage"));
				Parent(hud, "_timeSecLabel");
				Parent(hud, "_objectiveWindowLifeParent");
				Parent(hud, "_doubleCoinsButton");
				// The claim button sits in the claim group, which shows and enables it.
				Field(hud, "_claimGiftButton").transform.SetParent(Field(hud, "_claimGiftCanvasGroup").transform, false);
				var coinTally = Field(hud, "_coinTally");
				Also<CanvasGroup>(coinTally);
				On<CoinTally>(coinTally);
				// The rewind overlay is off and clear until a skip turns it on.
				// Its film has a dozen frames, enough for the second layer's head start of seven.
				var rewind = Get<RewindController>(hud, "_rewindController");
				rewind.enabled = false;
				Set(rewind, "_frames", Enumerable.Range(0, 12).Select(i => Art<Sprite>("Rewind" + i)).ToArray());
				Get<CanvasGroup>(hud, "_rewindCanvas").alpha = 0f;
				Set(hud, "_livesPrefab", Prefab<UILife>("UI/Life"));
				Set(hud, "_objectiveWindowLifePrefab", Prefab<UILife>("UI/ObjectiveLife"));
				Set(hud, "_passengerPrefab", PassengerPrefab<UIPassenger>("UI/Passenger"));
				Set(hud, "_objectiveWindowPassengerPrefab", PassengerPrefab<LevelInfoPassenger>("UI/ObjectivePassenger"));
			});
			Design<SelectionPanel>(selection =>
			{
				Also<Image>(Parent(selection, "_startGameButton"));
				Parent(selection, "_doubleCoinsButton");
				Add<TextMeshProUGUI>(Get<TextMeshProUGUI>(selection, "_dailyCoinLabel").transform, "SubLabel");
				Set(selection, "_dailyGiftPrefab", Prefab("UI/DailyGift", gift =>
				{
					var coin = Create("Coin", gift.transform);
					Create("Front", coin.transform);
					Create("Back", coin.transform);
					Create("Shine", gift.transform);
					On<DailyGiftCoin>(gift);
				}));
				var config = Get<LiftSelectorConfiguration>(selection, "_selectorConfig");
				Selector(config);
				// The menu's coin tally, which the daily gift's coins fly to.
				On<CoinTally>(Get<CanvasGroup>(config, "_coinTallyCanvasGroup").gameObject);
			});
			Design<StageCompletedPanel>(completed =>
			{
				Also<UnityEngine.Animation>(Field(completed, "_stageCompletedHeadLabel"));
				Also<UnityEngine.Animation>(Field(completed, "_stageCompletedHeadBackLabel"));
				Also<CanvasGroup>(Field(completed, "_coinTally"));
				Selector(Get<LiftSelectorConfiguration>(completed, "_selectorConfig"));
			});
			Design<GameOverPanel>(gameOver =>
			{
				Set(gameOver, "_liftThumbs", ContentManager.Lifts.Lifts.Select(lift => new GameOverPanel.Thumb
				{
					LiftId = lift.Id,
					ThumbGameObject = Create("Thumb" + lift.Id, gameOver.transform)
				}).ToList());
				Add<TextMeshProUGUI>(Get<RectTransform>(gameOver, "_retryButtonTransform"), "Label");
				Selector(Get<LiftSelectorConfiguration>(gameOver, "_selectorConfig"));
			});
			Design<ProgressPanel>(progress =>
			{
				var pointer = Get<RectTransform>(progress, "_pointerRect");
				Add<DG.Tweening.DOTweenAnimation>(pointer, "Bounce");
				Also<Slider>(Wrap(pointer, "PointerSlider"));
			});
			Design<SettingsPanel>(settings => Set(settings, "_uiLevelTogglePrefab", Prefab("UI/LevelToggle", toggle =>
			{
				Add<TextMeshProUGUI>(toggle.transform, "Label");
				Add<Toggle>(toggle.transform, "Checkbox");
			})));
			Design<LanguageSelectionPopup>(languages =>
			{
				Set(languages, "_languageSelectionPrefab", Prefab("UI/Language", language =>
				{
					var setup = language.AddComponent<UILanguage>();
					Set(setup, "_languageLabel", Add<TextMeshProUGUI>(language.transform, "Label"));
					Set(setup, "_toggle", language.AddComponent<Toggle>());
					Fill(setup);
				}));
				HideOnBack(languages);
			});
			Design<CreditsPopup>(HideOnBack);
			Design<CoinTally>(tally =>
			{
				// The label sits in a frame whose first child is the coin icon; one setup for the tally's kind.
				var frame = Wrap(Get<TextMeshProUGUI>(tally, "_label"), "Frame");
				var icon = Get<Transform>(tally, "_coinIcon");
				icon.SetParent(frame.transform, false);
				icon.SetAsFirstSibling();
				var setup = new CoinTally.CoinTallySetup();
				Set(setup, "_coinTallyType", Get<CoinTally.CoinTallyType>(tally, "_coinTallyType"));
				Set(setup, "_size", new Vector2(200, 80));
				Set(tally, "_coinTallySetups", new List<CoinTally.CoinTallySetup> { setup });
			});
			Design<TowerProgressVisualiser>(tower =>
			{
				// A toggle per stage, named after it, with its image; the component's Reset matches them up.
				foreach (var stage in ContentManager.Stages.Stages)
				{
					var toggle = Add<Toggle>(tower.transform, stage.Id);
					Add<Image>(toggle.transform, "Lock");
				}
				// The designer ran Reset in the editor, with the hierarchy active and nothing awake: the tower is held
				// on its own meanwhile, as a prefab is.
				var screen = tower.transform.parent;
				Prefabs.Make("Editor/Tower", true, editor => tower.transform.SetParent(editor.transform, false));
				Invoke(tower, "Reset");
				tower.transform.SetParent(screen, false);
				// Each stage has a checkpoint marker (the game-over panel sets every one).
				foreach (var setup in tower.StageToggles)
				{
					Set(setup, "_checkpointGO", Create("Checkpoint", setup.Toggle.transform));
				}
			});
			Design<TutorialPopup>(popup =>
			{
				// An explanation per tutorial objective, at the index of its level number.
				var levels = ContentManager.Stages.Stages.Where(s => s.IsTutorial).SelectMany(s => s.Objectives).Select(o => o.LevelNumber).DefaultIfEmpty(1).Max();
				Set(popup, "_objectiveGameObjects", Enumerable.Range(1, levels).Select(level => Create("Step" + level, popup.transform)).ToList());
			});
			Design<PickupPopup>(popup =>
			{
				// A picture and a description per pickup, shown the first time one appears.
				var setupType = typeof(PickupPopup).GetNestedType("PickupPopupSetup", System.Reflection.BindingFlags.NonPublic);
				var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(setupType));
				foreach (var pickup in ContentManager.Pickups)
				{
					var setup = Activator.CreateInstance(setupType, true);
					Set(setup, "_pickup", pickup.Id);
					Set(setup, "_popUpDescriptionKey", new I2.Loc.LocalizedString { mTerm = "Pickups/" + pickup.Id + "Description" });
					Set(setup, "_sprite", Art<Sprite>(pickup.Id));
					list.Add(setup);
				}
				Set(popup, "_pickupPopups", list);
			});
			Design<LeaderboardPanel>(leaderboard => Set(leaderboard, "_itemPrefab", Prefab<LeaderboardItem>("UI/LeaderboardItem").GetComponent<LeaderboardItem>()));
			Design<CoinStorePanel>(store => Set(store, "_coinButtons", Enum.GetValues(typeof(Valdaro.Services.CoinPurchaseGroup)).Cast<Valdaro.Services.CoinPurchaseGroup>().Select(group =>
			{
				var button = new CoinStorePanel.CoinStoreButton();
				Set(button, "_group", group);
				var holder = Create(group + "Holder", store.transform);
				Set(button, "_button", Add<Button>(holder.transform, group.ToString()));
				Fill(button, holder.transform);
				return button;
			}).ToList()));
		}

		/// <summary>
		/// The lift selector's parts: buttons with a label inside, the buy button with its button, the bottom buttons.
		/// </summary>
		private static void Selector(LiftSelectorConfiguration config)
		{
			Add<TextMeshProUGUI>(Get<Button>(config, "_upgradeCapacityButton").transform, "Cost");
			Add<TextMeshProUGUI>(Get<Button>(config, "_upgradeSpeedButton").transform, "Cost");
			Add<Button>(Get<GameObject>(config, "_buyButton").transform, "Button");
			Also<Image>(Get<UnityEngine.Animation>(config, "_logoAnimation").gameObject);
			var bottom = Get<RectTransform>(config, "_bottomButtonsRect");
			for (var i = 0; i < 3; i++)
			{
				Create("Button" + i, bottom);
			}
			Set(config, "_speedSlot", Prefab<UIAttributeSlot>("UI/SpeedSlot"));
			Set(config, "_capacitySlot", Prefab<UIAttributeSlot>("UI/CapacitySlot"));
		}

		private static GameObject Field(Component component, string field)
		{
			var value = Get<object>(component, field);
			return value as GameObject ?? ((Component)value).gameObject;
		}

		private static GameObject Parent(Component component, string field)
		{
			return Wrap(Field(component, field).transform, field.TrimStart('_') + "Parent");
		}

		private static T Also<T>(GameObject go) where T : Component
		{
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		public static T Art<T>(string name) where T : UnityEngine.Object
		{
			var art = (T)Activator.CreateInstance(typeof(T), true);
			art.name = name;
			return art;
		}

		/// <summary>
		/// A UI prefab with the component; for the passenger rows, a setup per passenger type.
		/// </summary>
		private static GameObject Prefab<T>(string path) where T : Component
		{
			return Prefab(path, go => On<T>(go));
		}

		private static GameObject PassengerPrefab<T>(string path) where T : Component
		{
			return Prefab(path, go =>
			{
				var item = On<T>(go);
				Set(item, "_passengerSetups", ContentManager.Passengers.PassengerTypes.Select(t =>
				{
					var setup = new UIPassengerSetup();
					Set(setup, "_type", t.Id);
					Set(setup, "_size", 60f + 30f * t.Weight);
					return setup;
				}).ToList());
			});
		}

		private static readonly Dictionary<string, GameObject> Made = new Dictionary<string, GameObject>();

		/// <summary>
		/// A UI prefab, made once: several screens point at the same one.
		/// </summary>
		public static GameObject Prefab(string path, Action<GameObject> build)
		{
			if (!Made.TryGetValue(path, out var prefab) || prefab == null)
			{
				Made[path] = prefab = Prefabs.Make(path, true, build);
			}
			return prefab;
		}
	}
}
