using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Valdaro.Core;
using Valdaro.Services;
using Valdaro.UI;
using Xunit;
using static Valdaro.Host.Placeholders;

namespace Valdaro.Tests
{
	public class CoinTests
	{
		private static CoinManager Coins => CoinManager.Instance;

		private static CoinStorePanel.CoinStoreButton StoreButton(Game game, CoinPurchaseGroup group)
		{
			var store = Object.FindObjectOfType<CoinStorePanel>();
			return Get<List<CoinStorePanel.CoinStoreButton>>(store, "_coinButtons").First(b => b.Group == group);
		}

		private static void OpenStore(Game game, SelectionPanel selection)
		{
			game.Click(Get<Button>(selection, "_coinStoreButton"));
			Assert.True(game.ScreenManager.IsShowingScreen<CoinStorePanel>(), "no coin store");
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

				var claimed = start + ContentManager.GameConstants.DailyBonusCoins;
				Assert.Equal(claimed, Coins.CurrentBalance);
				var tally = Get<TextMeshProUGUI>(Get<CanvasGroup>(Get<LiftSelectorConfiguration>(selection, "_selectorConfig"), "_coinTallyCanvasGroup").GetComponent<CoinTally>(), "_label");
				Assert.Equal(claimed.ToString(), tally.text);
				Assert.False(claimView.activeSelf);
				Assert.False(giftButton.interactable);
				Assert.True(Get<Image>(selection, "_coinFill").gameObject.activeSelf, "no gift timer");

				// Before the interval is over a tap on the gift opens nothing.
				game.Click(giftButton);
				Assert.False(claimView.activeSelf);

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
					Advertisement.NextResult = ShowResult.Skipped;
					game.Click(doubleButton);
					game.StepSeconds(0.5f);
					Assert.True(game.ScreenManager.IsShowingAnyPopup(), "no ad failure popup");
				}
				finally
				{
					Advertisement.NextResult = ShowResult.Finished;
				}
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
			TestStore.Reset();
			TestStore.SetPrice("com.calteren.valdaro.coinssmall", 1.49m);
			try
			{
				using (var game = new Game())
				{
					var selection = game.ToSelection();
					OpenStore(game, selection);
					var small = StoreButton(game, CoinPurchaseGroup.Small);
					Assert.Equal("$1.49", small.PriceLabel.text);
					var start = Coins.CurrentBalance;

					game.Click(small.Button);
					game.StepSeconds(1.5f);
					Assert.Equal(start, Coins.CurrentBalance);
					Assert.True(small.Button.interactable);
					Assert.False(GameManager.Instance.UserStats.AdsDisabled);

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
				var ad = StoreButton(game, CoinPurchaseGroup.WatchAd);
				var follow = StoreButton(game, CoinPurchaseGroup.InstagramFollow);
				var start = Coins.CurrentBalance;

				game.Click(ad.Button);
				game.StepSeconds(0.5f);
				var afterAd = start + Coins.GetCoinsForGroup(CoinPurchaseGroup.WatchAd).Coins;
				Assert.Equal(afterAd, Coins.CurrentBalance);
				Assert.False(ad.Button.interactable);

				game.Click(follow.Button);
				Assert.Contains("http://instagram.com/samplegamepage", Application.OpenedUrls);
				game.StepSeconds(1.5f);
				Assert.Equal(afterAd + Coins.GetCoinsForGroup(CoinPurchaseGroup.InstagramFollow).Coins, Coins.CurrentBalance);
				Assert.False(follow.Button.interactable);
				Assert.True(Coins.HasClaimedAdsBonus && Coins.HasClaimedInstagramFollowBonus);
			}
		}
	}
}
