/*
 * These tests check the lift selection screen: the chosen lift persists across a restart into the
 * run, a gift lift with order 0 is not given, a capacity upgrade is either paid or sends the
 * player to the coin store, the bottom buttons spring in without a logo, and a store purchase
 * unlocks a lift only after approval. Helpers read the panel's selector configuration by private
 * field name, and Play presses start and waits for a session with a lift. Shared content and the
 * test store are changed only inside try blocks and restored in finally.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.UI;
using Xunit;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Tests
{
	public class GarageTests
	{
		private static GameManager Manager => GameManager.Instance;

		/// <summary>
		/// First throws if no available lift has the id.
		/// </summary>
		private static Valdaro.User.UserLift Lift(string id) => Manager.AvailableLifts.First(l => l.LiftId == id);

		private static LiftSelectorConfiguration Config(SelectionPanel selection) => Get<LiftSelectorConfiguration>(selection, "_selectorConfig");

		private static void Play(Game game, SelectionPanel selection)
		{
			game.Click(Get<Button>(selection, "_startGameButton"));
			// A run counts as started once its session has a lift, within 5 game seconds.
			Assert.True(game.StepUntil(() => Manager.StageSession != null && Manager.StageSession.Lift != null, 5f), "no run");
		}

		[Fact]
		public void SelectedLiftIsKeptAndUsedInTheNextRun()
		{
			using (var game = new Game())
			{
				var selection = game.ToSelection();
				var first = ContentManager.Lifts.GetItemById("1");
				// The tutorial's lift starts selected, so lift "1" is not current yet.
				Assert.NotEqual(first, Manager.CurrentLiftProfile);
				Assert.True(Manager.OwnedLifts.Count >= 2, "the tutorial's lift is owned");

				// Dragging right by 200 pixels brings the lift on the left, "1", into place as the
				// current lift.
				game.SwipeLifts(200f);
				Assert.Equal(first, Manager.CurrentLiftProfile);
				Assert.Equal(I2.Loc.LocalizationManager.GetTranslation("Lifts/Lift1Name"), Config(selection).NameLabel.text);

				// The restart reuses the save folder, so the selection must survive it.
				game.Restart();
				selection = game.ToSelection();
				Assert.Equal(first, Manager.CurrentLiftProfile);
				Play(game, selection);
				Assert.Equal(first.Capacity, Manager.StageSession.Lift.Capacity);
			}
		}

		[Fact]
		public void AGiftsLiftKeptOutOfTheGarageIsNotGiven()
		{
			using (var game = new Game())
			{
				// The designer takes the tutorial gift's lift out of the garage (order 0): the gift gives no lift.
				var rocket = ContentManager.Lifts.GetItemById("2");
				// Lift "2" is shared content; it gets its order of 2 back in finally.
				rocket.Order = 0;
				try
				{
					game.ToSelection();
					Assert.True(game.Errors.Count == 0, string.Join("\n", game.Errors));
					Assert.DoesNotContain(Manager.AvailableLifts, l => l.LiftId == "2");
					// With the gift giving no lift, "1" stays current.
					Assert.Equal("1", Manager.CurrentLiftProfile.Id);
				}
				finally
				{
					rocket.Order = 2;
				}
			}
		}

		[Fact]
		public void UpgradeIsPaidAndAppliedOrRefusedForWantOfCoins()
		{
			using (var game = new Game())
			{
				var selection = game.ToSelection();
				var coins = CoinManager.Instance;
				var config = Config(selection);
				var lift = Lift(Manager.CurrentLiftProfile.Id);
				var start = coins.CurrentBalance;
				var cost = ContentManager.Lifts.Constants.GetCapacityUpgradeCost(lift);
				// The upgrade first tried costs more than a new wallet holds.
				Assert.True(cost > start, "the tutorial's lift costs more to upgrade than a new wallet holds");
				Assert.Equal(cost.ToString(), config.UpgradeCapacityButton.GetComponentInChildren<TextMeshProUGUI>().text);

				game.Click(config.UpgradeCapacityButton);
				// The refusal leaves the balance and the capacity unchanged and opens the store.
				Assert.Equal(start, coins.CurrentBalance);
				Assert.Equal(lift.Profile.Capacity, lift.TotalCapacity);
				Assert.True(game.ScreenManager.IsShowingScreen<CoinStorePanel>(), "no coin store");

				game.ScreenManager.NavigateBack();
				game.StepSeconds(2f);
				Assert.True(game.ScreenManager.IsShowingScreen<SelectionPanel>());
				// After returning, the selection moves to lift "1", whose upgrade the wallet can
				// pay.
				game.SwipeLifts(200f);
				lift = Lift(Manager.CurrentLiftProfile.Id);
				Assert.Equal("1", lift.LiftId);
				cost = ContentManager.Lifts.Constants.GetCapacityUpgradeCost(lift);
				game.Click(config.UpgradeCapacityButton);
				Assert.Equal(start - cost, coins.CurrentBalance);
				// Paying raises capacity by exactly one, and the next run's lift carries it.
				Assert.Equal(lift.Profile.Capacity + 1, lift.TotalCapacity);

				Play(game, selection);
				Assert.Equal(lift.Profile.Capacity + 1, Manager.StageSession.Lift.Capacity);
			}
		}

		[Fact]
		public void BottomButtonsSpringInOnAMenuWithoutALogo()
		{
			using (var game = new Game())
			{
				// Clearing the logo animation before the panel wakes gives a menu without a logo.
				game.Setup<SelectionPanel>(selection => Set(Config(selection), "_logoAnimation", null));
				Player.Returning(game);
				Assert.True(game.StepUntil(() => game.ScreenManager != null && game.ScreenManager.IsShowingScreen<SelectionPanel>(), 20f), "no selection panel");
				var button = Get<RectTransform>(Config(Object.FindObjectOfType<SelectionPanel>()), "_bottomButtonsRect").GetChild(0);
				var largest = 0f;
				// The condition is always false, so this samples the button's scale every frame
				// for 4 seconds and keeps the largest value.
				game.StepUntil(() =>
				{
					largest = Mathf.Max(largest, button.localScale.x);
					return false;
				}, 4f);
				// The spring curve overshoots, then settles at full size.
				Assert.True(largest > 1.1f, "no overshoot: " + largest);
				// Compared to 2 decimal places.
				Assert.Equal(1f, button.localScale.x, 2);
			}
		}

		[Fact]
		public void UnpaidPurchaseLeavesTheLiftLocked()
		{
			// The store keeps its state between tests, so it is reset before and after.
			TestStore.Reset();
			TestStore.SetPrice("com.calteren.valdaro.lift03", 2.99m);
			try
			{
				using (var game = new Game())
				{
					var selection = game.ToSelection();
					var config = Config(selection);
					var current = Manager.CurrentLiftProfile;
					// Dragging left by 200 pixels shows lift "3", which is unowned, so the current
					// lift stays as it was.
					game.SwipeLifts(-200f);
					var freighter = Lift("3");
					Assert.False(freighter.IsOwned);
					Assert.Equal(current, Manager.CurrentLiftProfile);
					Assert.True(config.BuyButton.activeSelf, "no buy button");
					Assert.Equal("$2.99", config.LiftPriceLabel.text);

					// Without an approval the purchase leaves the lift locked and the selection
					// unchanged.
					game.Click(config.BuyButton.GetComponentInChildren<Button>());
					game.StepSeconds(1f);
					Assert.False(freighter.IsOwned);
					Assert.Equal(current, Manager.CurrentLiftProfile);

					// Only the approved purchase makes lift "3" owned and current.
					TestStore.ApproveNextPurchase();
					game.Click(config.BuyButton.GetComponentInChildren<Button>());
					game.StepSeconds(1f);
					Assert.True(Lift("3").IsOwned);
					Assert.Equal("3", Manager.CurrentLiftProfile.Id);
				}
			}
			finally
			{
				TestStore.Reset();
			}
		}
	}
}
