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
		public static void Build(GameObject go, GameObject lifts, GameObject placementDummy)
		{
			go.AddComponent<RectTransform>();
			var canvas = go.AddComponent<Canvas>();
			canvas.worldCamera = Camera.main;
			go.AddComponent<CanvasScaler>();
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
				var component = screen.AddComponent(type);
				Wire(component);
				Fill(component);
			}
			Fill(screens);
		}

		/// <summary>
		/// What each screen's hierarchy holds beyond its own references: the parents, siblings and lists its code reads.
		/// </summary>
		private static void Wire(Component screen)
		{
			switch (screen)
			{
				case HUDPanel hud:
					Fill(hud);
					Also<CanvasGroup>(Parent(hud, "_pauseButton"));
					Also<CanvasGroup>(Field(hud, "_upButton"));
					Also<Button>(Field(hud, "_upButton"));
					Also<CanvasGroup>(Field(hud, "_downButton"));
					Also<Button>(Field(hud, "_downButton"));
					Also<HorizontalLayoutGroup>(Field(hud, "_steeringButtonsRect"));
					Also<CanvasGroup>(Field(hud, "_gameOverImage"));
					Parent(hud, "_timeSecLabel");
					Parent(hud, "_objectiveWindowLifeParent");
					Parent(hud, "_doubleCoinsButton");
					var coinTally = Get<GameObject>(hud, "_coinTally");
					coinTally.AddComponent<CanvasGroup>();
					CoinTally(coinTally, Valdaro.UI.CoinTally.CoinTallyType.NoAddCoinsButton);
					Set(hud, "_livesPrefab", Prefab<UILife>("UI/Life"));
					Set(hud, "_objectiveWindowLifePrefab", Prefab<UILife>("UI/ObjectiveLife"));
					Set(hud, "_passengerPrefab", PassengerPrefab<UIPassenger>("UI/Passenger"));
					Set(hud, "_objectiveWindowPassengerPrefab", PassengerPrefab<LevelInfoPassenger>("UI/ObjectivePassenger"));
					Set(Get<RewindController>(hud, "_rewindController"), "_frames", new[] { Art<Sprite>("Rewind") });
					break;
				case SelectionPanel selection:
					Fill(selection);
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
					Selector(Get<LiftSelectorConfiguration>(selection, "_selectorConfig"));
					break;
				case StageCompletedPanel completed:
					Fill(completed);
					Also<Animation>(Field(completed, "_stageCompletedHeadLabel"));
					Also<Animation>(Field(completed, "_stageCompletedHeadBackLabel"));
					Also<CanvasGroup>(Field(completed, "_coinTally"));
					CoinTally(Field(completed, "_coinTally"), Valdaro.UI.CoinTally.CoinTallyType.NoAddCoinsButton);
					Selector(Get<LiftSelectorConfiguration>(completed, "_selectorConfig"));
					break;
				case GameOverPanel gameOver:
					Fill(gameOver);
					Add<TextMeshProUGUI>(Get<RectTransform>(gameOver, "_retryButtonTransform"), "Label");
					Selector(Get<LiftSelectorConfiguration>(gameOver, "_selectorConfig"));
					break;
				case ProgressPanel progress:
					Fill(progress);
					var pointer = Get<RectTransform>(progress, "_pointerRect");
					Add<DG.Tweening.DOTweenAnimation>(pointer, "Bounce");
					Also<Slider>(Wrap(pointer, "PointerSlider"));
					break;
				case SettingsPanel settings:
					Fill(settings);
					Set(settings, "_uiLevelTogglePrefab", Prefab("UI/LevelToggle", toggle =>
					{
						Add<TextMeshProUGUI>(toggle.transform, "Label");
						Add<Toggle>(toggle.transform, "Checkbox");
					}));
					break;
				case LanguageSelectionPopup languages:
					Fill(languages);
					Set(languages, "_languageSelectionPrefab", Prefab("UI/Language", language =>
					{
						var setup = language.AddComponent<UILanguage>();
						Set(setup, "_languageLabel", Add<TextMeshProUGUI>(language.transform, "Label"));
						Set(setup, "_toggle", language.AddComponent<Toggle>());
						Fill(setup);
					}));
					break;
			}
		}

		/// <summary>
		/// The lift selector's parts: buttons with a label inside, the buy button with its button, the bottom buttons.
		/// </summary>
		private static void Selector(LiftSelectorConfiguration config)
		{
			Add<TextMeshProUGUI>(Get<Button>(config, "_upgradeCapacityButton").transform, "Cost");
			Add<TextMeshProUGUI>(Get<Button>(config, "_upgradeSpeedButton").transform, "Cost");
			Add<Button>(Get<GameObject>(config, "_buyButton").transform, "Button");
			var bottom = Get<RectTransform>(config, "_bottomButtonsRect");
			for (var i = 0; i < 3; i++)
			{
				Create("Button" + i, bottom);
			}
			Set(config, "_speedSlot", Prefab<UIAttributeSlot>("UI/SpeedSlot"));
			Set(config, "_capacitySlot", Prefab<UIAttributeSlot>("UI/CapacitySlot"));
		}

		/// <summary>
		/// A coin tally: its label sits in a frame whose first child is the coin icon, with the setup for its kind.
		/// </summary>
		public static CoinTally CoinTally(GameObject go, CoinTally.CoinTallyType type)
		{
			var tally = go.GetComponent<CoinTally>() ?? go.AddComponent<CoinTally>();
			var frame = Create("Frame", go.transform, true);
			var icon = Create("Coin", frame.transform);
			Set(tally, "_coinIcon", icon.transform);
			Set(tally, "_label", Add<TextMeshProUGUI>(frame.transform, "Label"));
			Set(tally, "_coinTallyType", type);
			var setup = new CoinTally.CoinTallySetup();
			Set(setup, "_coinTallyType", type);
			Set(setup, "_size", new Vector2(200, 80));
			Set(tally, "_coinTallySetups", new List<CoinTally.CoinTallySetup> { setup });
			Fill(tally);
			return tally;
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

		public static GameObject Prefab(string path, Action<GameObject> build)
		{
			return Prefabs.Make(path, true, build);
		}
	}
}
