/*
 * Exercises the coin economy end to end through the game's own UI: the daily gift and its ad
 * doubling, store purchases through TestStore, the one-time ad and follow packs, and the coin
 * costs of checkpoints and objective skips. Every test builds a fresh Game, reaches panels with
 * FindObjectOfType and their private fields by name through Get, and reads balances from the
 * CoinManager and GameManager singletons. FinishFirstStage plays a full stage so that the
 * checkpoint and skip offers exist. Static test switches such as Advertisement.NextResult and
 * TestStore are put back in finally blocks, because the tests run one at a time in one process and
 * would otherwise inherit them.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Gameplay;
using Valdaro.Services;
using Valdaro.UI;
using Xunit;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Tests
{
	public class CoinTests
	{
		/// <summary>
		/// Read on each use rather than cached, so after game.Restart it gives whatever instance is
		/// current.
		/// </summary>
		private static CoinManager Coins => CoinManager.Instance;

		private static CoinStorePanel.CoinStoreButton StoreButton(CoinPurchaseGroup group)
		{
			var store = Object.FindObjectOfType<CoinStorePanel>();
			// First throws when no button of the group exists, so the store panel must already be
			// in the scene; OpenStore takes care of that.
			return Get<List<CoinStorePanel.CoinStoreButton>>(store, "_coinButtons").First(b => b.Group == group);
		}

		private static GameManager Manager => GameManager.Instance;

		/// <summary>
		/// Plays the first stage from the selection panel with the debug build's objective completion (S key), flies
		/// the lift up to the gift, opens and claims it, and waits for the progress panel.
		/// </summary>
		private static ProgressPanel FinishFirstStage(Game game, SelectionPanel selection)
		{
			// Each pass waits up to 15 s for the session to be Running or Completed. Any other
			// state, such as a game over, fails the assert instead of looping forever.
			Manager.EnableDebug();
			game.Click(Get<Button>(selection, "_startGameButton"));
			while (true)
			{
				Assert.True(game.StepUntil(() => Manager.StageSession != null && Manager.StageSession.State is SessionState.Running or SessionState.Completed, 15f), "the run stopped");
				if (Manager.StageSession.State == SessionState.Completed)
				{
					break;
				}
				// S is held for exactly one PlayerLoop.Step, so it reads as a single press and
				// completes one objective. The 4.2 s wait then lets the next objective begin
				// before the state is checked again.
				Input.SetKey(KeyCode.S, true);
				PlayerLoop.Step();
				Input.SetKey(KeyCode.S, false);
				game.StepSeconds(4.2f);
			}
			var hud = Object.FindObjectOfType<HUDPanel>();
			var claim = Get<CanvasGroup>(hud, "_claimGiftCanvasGroup").gameObject;
			// The loop runs at most 900 frames, holding the lift's up move and pressing the mouse
			// on frames 0, 30, 60 and so on, until the claim view appears. If it never appears,
			// the loop ends quietly and the claim click below is what fails.
			for (var frame = 0; frame < 900 && !claim.activeInHierarchy; frame++)
			{
				Manager.RequestUpMove();
				Input.SetMouseButton(0, frame % 30 == 0);
				PlayerLoop.Step();
			}
			Input.SetMouseButton(0, false);
			Manager.ResetMove();
			// Same 1.6 s wait the selection-panel gift takes before its claim button is used.
			game.StepSeconds(1.6f);
			game.Click(Get<Button>(hud, "_claimGiftButton"));
			Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingScreen<ProgressPanel>(), 20f), "no progress panel");
			return Object.FindObjectOfType<ProgressPanel>();
		}

		private static void OpenStore(Game game, SelectionPanel selection)
		{
			game.Click(Get<Button>(selection, "_coinStoreButton"));
			Assert.True(game.ScreenManager.IsShowingScreen<CoinStorePanel>(), "no coin store");
			// The store's buttons are used only after this one-second wait.
			game.StepSeconds(1f);
		}

		[Fact]
		public void DailyGiftIsClaimedOnceAndTheWalletOutlivesARestart()
		{
			using (var game = new Game())
			{
				var selection = game.ToSelection();
				var start = Coins.CurrentBalance;
				Assert.Equal(ContentManager.GameConstants.StartValues.InitialCoinBalance, start);
				var giftButton = Get<Button>(selection, "_coinGiftButton");
				var claimView = Get<CanvasGroup>(selection, "_claimGiftCanvasGroup").gameObject;
				Assert.True(giftButton.interactable);

				game.Click(giftButton);
				Assert.True(claimView.activeSelf, "the gift view did not open");
				game.StepSeconds(1.6f);
				game.Click(Get<Button>(selection, "_claimGiftButton"));
				game.StepSeconds(2.5f);

				// For example, a start of 100 and a bonus of 50 must give exactly 150, both in the
				// wallet and on the tally label.
				var claimed = start + ContentManager.GameConstants.DailyBonusCoins;
				Assert.Equal(claimed, Coins.CurrentBalance);
				// The tally label sits behind the selector configuration's coin-tally canvas
				// group, on its CoinTally component.
				var tally = Get<TextMeshProUGUI>(Get<CanvasGroup>(Get<LiftSelectorConfiguration>(selection, "_selectorConfig"), "_coinTallyCanvasGroup").GetComponent<CoinTally>(), "_label");
				Assert.Equal(claimed.ToString(), tally.text);
				Assert.False(claimView.activeSelf);
				Assert.False(giftButton.interactable);
				Assert.True(Get<Image>(selection, "_coinFill").gameObject.activeSelf, "no gift timer");

				// Before the interval is over a tap on the gift opens nothing.
				game.Click(giftButton);
				Assert.False(claimView.activeSelf);

				// After the restart the wallet keeps the claimed amount, no bonus is pending, and
				// a tap on the gift adds nothing.
				game.Restart();
				selection = game.ToSelection();
				Assert.Equal(claimed, Coins.CurrentBalance);
				Assert.False(Coins.HasBonusToClaim);
				game.Click(Get<Button>(selection, "_coinGiftButton"));
				game.StepSeconds(2f);
				Assert.Equal(claimed, Coins.CurrentBalance);
			}
		}

		[Fact]
		public void GiftIsDoubledOnlyByAnAdWatchedToTheEnd()
		{
			using (var game = new Game())
			{
				var selection = game.ToSelection();
				var start = Coins.CurrentBalance;
				game.Click(Get<Button>(selection, "_coinGiftButton"));
				game.StepSeconds(1.6f);
				var doubleButton = Get<Button>(selection, "_doubleCoinsButton");
				try
				{
					// The finally restores Finished even when the assert fails, so a skipped ad
					// can't leak into later tests.
					Advertisement.NextResult = ShowResult.Skipped;
					game.Click(doubleButton);
					game.StepSeconds(0.5f);
					Assert.True(game.ScreenManager.IsShowingAnyPopup(), "no ad failure popup");
				}
				finally
				{
					Advertisement.NextResult = ShowResult.Finished;
				}
				// Only this second, finished ad doubles the gift: the wallet must end at start
				// plus twice the daily bonus.
				game.Click(doubleButton);
				game.StepSeconds(1.5f);
				game.Click(Get<Button>(selection, "_claimGiftButton"));
				game.StepSeconds(2.5f);

				Assert.Equal(start + 2 * ContentManager.GameConstants.DailyBonusCoins, Coins.CurrentBalance);
			}
		}

		[Fact]
		public void UnpaidPurchaseAddsNothingAndAnApprovedOneAddsItsCoins()
		{
			// TestStore is cleared before and after the test. The price set here is what the small
			// pack's label shows as "$1.49".
			TestStore.Reset();
			TestStore.SetPrice("com.calteren.valdaro.coinssmall", 1.49m);
			try
			{
				using (var game = new Game())
				{
					var selection = game.ToSelection();
					OpenStore(game, selection);
					var small = StoreButton(CoinPurchaseGroup.Small);
					Assert.Equal("$1.49", small.PriceLabel.text);
					var start = Coins.CurrentBalance;

					// Without an approval the purchase adds no coins, leaves the button usable and
					// keeps ads on.
					game.Click(small.Button);
					game.StepSeconds(1.5f);
					Assert.Equal(start, Coins.CurrentBalance);
					Assert.True(small.Button.interactable);
					Assert.False(GameManager.Instance.UserStats.AdsDisabled);

					// The approval covers just the next purchase. It credits the group's coins and
					// turns ads off.
					TestStore.ApproveNextPurchase();
					game.Click(small.Button);
					game.StepSeconds(1.5f);
					Assert.Equal(start + Coins.GetCoinsForGroup(CoinPurchaseGroup.Small).Coins, Coins.CurrentBalance);
					Assert.True(GameManager.Instance.UserStats.AdsDisabled, "a purchase turns the ads off");
				}
			}
			finally
			{
				TestStore.Reset();
			}
		}

		[Fact]
		public void AdPackAndFollowPayOnce()
		{
			using (var game = new Game())
			{
				var selection = game.ToSelection();
				OpenStore(game, selection);
				var ad = StoreButton(CoinPurchaseGroup.WatchAd);
				var follow = StoreButton(CoinPurchaseGroup.InstagramFollow);
				var start = Coins.CurrentBalance;

				// The ad pack pays after 0.5 s and then disables its button, so it pays only once.
				game.Click(ad.Button);
				game.StepSeconds(0.5f);
				var afterAd = start + Coins.GetCoinsForGroup(CoinPurchaseGroup.WatchAd).Coins;
				Assert.Equal(afterAd, Coins.CurrentBalance);
				Assert.False(ad.Button.interactable);

				// The follow button opens the page through Application.OpenURL, recorded in
				// OpenedUrls, and its coins arrive within 1.5 s on top of the ad pack's.
				game.Click(follow.Button);
				Assert.Contains("http://instagram.com/samplegamepage", Application.OpenedUrls);
				game.StepSeconds(1.5f);
				Assert.Equal(afterAd + Coins.GetCoinsForGroup(CoinPurchaseGroup.InstagramFollow).Coins, Coins.CurrentBalance);
				Assert.False(follow.Button.interactable);
				Assert.True(Coins.HasClaimedAdsBonus && Coins.HasClaimedInstagramFollowBonus);
			}
		}

		[Fact]
		public void CheckpointIsRefusedWhenShortPaidAfterwardsAndPlayResumesFromIt()
		{
			using (var game = new Game())
			{
				var progress = FinishFirstStage(game, game.ToSelection());
				// After the finished stage the session already holds the next stage, whose id must
				// differ from the saved checkpoint for the save to be observable.
				var next = Manager.StageSession.Stage;
				var saved = Manager.UserStats.CheckpointStage;
				Assert.NotEqual(next.Id, saved);
				// The first offer explains checkpoints in a popup; closing it brings the button in.
				Assert.True(game.StepUntil(() => game.ScreenManager.IsShowingAnyPopup(), 5f), "no checkpoint explanation");
				game.Click(Object.FindObjectOfType<SaveCheckpointInfoPopup>().BackButton);
				var save = Get<Button>(progress, "_saveCheckpointButton");
				Assert.True(game.StepUntil(() => save.gameObject.activeInHierarchy && save.interactable, 2f), "no checkpoint offer");

				// Emptying the wallet makes the save click open the store and leaves the
				// checkpoint untouched.
				Coins.TryConsumeCost(Coins.CurrentBalance);
				game.Click(save);
				Assert.True(game.ScreenManager.IsShowingScreen<CoinStorePanel>(), "no coin store");
				Assert.Equal(saved, Manager.UserStats.CheckpointStage);

				game.StepSeconds(1f);
				game.Click(StoreButton(CoinPurchaseGroup.WatchAd).Button);
				game.StepSeconds(0.5f);
				var balance = Coins.CurrentBalance;
				// The ad pack alone must cover the cost; after navigating back, the second save
				// deducts exactly CheckpointCost.
				Assert.True(balance >= next.CheckpointCost, "the ad pack pays for the checkpoint");
				game.ScreenManager.NavigateBack();
				Assert.True(game.ScreenManager.IsShowingScreen<ProgressPanel>());
				game.Click(save);
				Assert.Equal(next.Id, Manager.UserStats.CheckpointStage);
				Assert.Equal(balance - next.CheckpointCost, Coins.CurrentBalance);

				// On a fresh start the saved checkpoint is offered in a popup, and resuming loads
				// that next stage.
				game.Restart();
				var selection = game.ToSelection();
				game.Click(Get<Button>(selection, "_startGameButton"));
				var popup = Object.FindObjectOfType<CheckpointPopup>();
				Assert.True(popup != null && game.ScreenManager.IsShowingAnyPopup(), "no checkpoint choice");
				game.Click(Get<Button>(popup, "_resumeButton"));
				Assert.True(game.ScreenManager.IsShowingScreen<HUDPanel>());
				Assert.Equal(next, Manager.StageSession.Stage);
			}
		}

		[Fact]
		public void SkippingAnObjectiveIsPaidOrOpensTheStoreWhenShort()
		{
			using (var game = new Game())
			{
				// Skips are offered on a stage the player has completed once.
				FinishFirstStage(game, game.ToSelection());
				// The first stage is finished once and the game restarted, because only then is
				// the skip offer shown.
				game.Restart();
				var selection = game.ToSelection();
				game.Click(Get<Button>(selection, "_startGameButton"));
				var hud = Object.FindObjectOfType<HUDPanel>();
				var skip = Get<Button>(hud, "_skipObjectiveButton");
				Assert.True(game.StepUntil(() => skip.gameObject.activeInHierarchy && skip.interactable, 5f), "no skip offer");
				var objective = Manager.StageSession.CurrentObjective.Objective;
				var balance = Coins.CurrentBalance;

				game.Click(skip);
				// The skip cost leaves the wallet at the click itself, before the objective
				// changes.
				Assert.Equal(balance - objective.SkipCost, Coins.CurrentBalance);
				Assert.True(game.StepUntil(() => Manager.StageSession.CurrentObjective.Objective != objective, 5f), "not skipped");

				objective = Manager.StageSession.CurrentObjective.Objective;
				Assert.True(game.StepUntil(() => skip.gameObject.activeInHierarchy && skip.interactable, 5f), "no skip offer on the next objective");
				// With an empty wallet the skip opens the store instead, and the current objective
				// stays.
				Coins.TryConsumeCost(Coins.CurrentBalance);
				game.Click(skip);
				Assert.True(game.ScreenManager.IsShowingScreen<CoinStorePanel>(), "no coin store");
				Assert.Equal(objective, Manager.StageSession.CurrentObjective.Objective);
			}
		}
	}
}
