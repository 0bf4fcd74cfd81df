/*
 * Tests the diamond, coin and disc shops, the rewarded video, the banner and interstitial ads, and
 * ad removal. Each test swaps the static UM_InAppPurchaseManager.Store and GoogleMobileAd.Network
 * for PaidStore or FillNetwork where a step needs a sale or an ad. Dispose sets UnpaidStore and
 * NoFillNetwork back, so a swap in one test does not carry into the next. Purchases go through
 * AlertPopup button[1] to confirm, and the results are read from the balances in Game.UserDataRP.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : GameTest
    {
        /// <summary>A store that sells: each purchase is paid with a Google order id.</summary>
        sealed class PaidStore : IBillingStore
        {
            public UM_PurchaseResult Purchase(UM_InAppProduct product)
            {
                // Every purchase succeeds, with the same order id and the product's own id as its
                // SKU.
                return new UM_PurchaseResult { isSuccess = true, product = product, Google_PurchaseInfo = new GooglePurchaseTemplate { OrderId = "GPA.3301-0001", SKU = product.id } };
            }
            /// <summary>
            /// Nothing counts as owned, a restore reports success, and the inventory is always
            /// empty.
            /// </summary>
            public bool IsPurchased(string productId) { return false; }
            public bool Restore() { return true; }
            public List<GooglePurchaseTemplate> Inventory() { return new List<GooglePurchaseTemplate>(); }
        }

        /// <summary>An ad network that fills every request (interstitials once they are on).</summary>
        sealed class FillNetwork : IAdNetwork
        {
            /// <summary>
            /// Tests switch this off to hold back interstitials while every other format still
            /// fills.
            /// </summary>
            public bool interstitial = true;
            public bool HasFill(string format) { return format != "interstitial" || interstitial; }
        }

        public override void Dispose()
        {
            // Both statics are reset before the base cleanup, so the next test starts with the
            // unpaid store and an empty ad network.
            UM_InAppPurchaseManager.Store = new UnpaidStore();
            GoogleMobileAd.Network = new NoFillNetwork();
            base.Dispose();
        }

        void OpenShop(string button, string popup)
        {
            StartGame();
            Click("TutorialPage01/ButtonSkip");
            Click(button);
            // The subscription cell appearing is the sign that the shop's table has been filled.
            Assert.True(WaitFor(() => Shows(popup + "/tableView/CellShopSubscription")), Screen());
        }

        ulong Jewels { get { return (ulong)Game.UserDataRP.rpJewel.Value; } }

        [Fact]
        public void TheStoreRefusesUnpaidAndAPaidStoreAddsDiamondsDoubledTheFirstTime()
        {
            OpenShop("ButtonJewel", "JewelPopup");
            // The first purchase of the 10-diamond pack is doubled, as its label shows.
            Assert.Equal("x 10 x 2", NGUIText.StripSymbols(Label("CellShopDiamond#1/labelAmount").text));
            Assert.Equal("USD0.99", Label("CellShopDiamond#1/labelPrice").text);
            Assert.True(Shows("labelFirstPurchased"));

            Click("CellShopDiamond#1/buttonPrice");
            // With the default store the purchase only leaves a billing log line. The same holds
            // for the subscription, which is checked next.
            Assert.True(WaitFor(() => !Shows("IndicatorPopup") && Output.Contains("[billing] Purchase iap.tunespiano.diamond10")), Screen());
            Click("CellShopSubscription/ButtonSubscribe");
            Assert.True(WaitFor(() => !Shows("IndicatorPopup") && Output.Contains("[billing] Subscribe ")), Screen());
            Assert.Equal(0UL, Jewels);
            Assert.False(Game.UserDataRP.rpSubscription.Value);

            UM_InAppPurchaseManager.Store = new PaidStore();
            Click("CellShopDiamond#1/buttonPrice");
            // The first paid purchase adds 10 × 2 = 20 diamonds.
            Assert.True(WaitFor(() => Jewels == 20), Screen());
            // After the first purchase the double offer is gone and the pack reads plain "x 10",
            // so the next buy adds only 10: 20 + 10 = 30.
            Assert.True(WaitFor(() => !Shows("labelFirstPurchased") && Object.FindObjectsOfType<CellShopDiamond>().Any(c => NGUIText.StripSymbols(c.labelAmount.text) == "x 10")), Screen());
            Click(Object.FindObjectsOfType<CellShopDiamond>().Single(c => NGUIText.StripSymbols(c.labelAmount.text) == "x 10").buttonPrice);
            Assert.True(WaitFor(() => Jewels == 30), Screen());
        }

        [Fact]
        public void CoinsCostDiamondsAfterAConfirmAndTooFewDiamondsOpenTheDiamondShop()
        {
            OpenShop("ButtonCoin", "CoinPopup");
            Click("CellShopCoin#1/buttonPrice");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            // With no diamonds the confirm leads to the diamond shop, and no coins are added.
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("JewelPopup")), Screen());
            Assert.Equal(0UL, (ulong)Game.UserDataRP.rpCoin.Value);
            Click("JewelPopup/ButtonClose");
            Assert.True(WaitFor(() => !Shows("JewelPopup")), Screen());

            Game.UserDataRP.rpJewel.Value = 3;
            Click("CellShopCoin#1/buttonPrice");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => 1000UL == (ulong)Game.UserDataRP.rpCoin.Value), Screen());
            // The 1000-coin pack costs one diamond: 3 − 1 = 2.
            Assert.Equal(2UL, Jewels);
        }

        [Fact]
        public void DiscsCostCoinsAfterAConfirmAndTooFewCoinsOpenTheCoinShop()
        {
            OpenShop("ButtonDisc", "DiscPopup");
            Click("CellShopDisc#1/buttonPrice");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => Shows("CoinPopup")), Screen());
            // The disc count stays at its starting 5 when the coins are short.
            Assert.Equal(5UL, (ulong)Game.UserDataRP.rpDisc.Value);
            Click("CoinPopup/ButtonClose");
            Assert.True(WaitFor(() => !Shows("CoinPopup")), Screen());

            Game.UserDataRP.rpCoin.Value = 2500;
            Click("CellShopDisc#1/buttonPrice");
            Assert.True(WaitFor(() => Shows("AlertPopup")), Screen());
            Click("AlertPopup/button[1]");
            Assert.True(WaitFor(() => 10UL == (ulong)Game.UserDataRP.rpDisc.Value), Screen());
            // The pack costs 2000 coins and adds 5 discs: 2500 − 2000 = 500 coins, and 5 + 5 = 10
            // discs.
            Assert.Equal(500UL, (ulong)Game.UserDataRP.rpCoin.Value);
        }

        [Fact]
        public void WithoutAnAdTheVideoIsNotReadyAndAFinishedVideoPaysItsRewardOnce()
        {
            OpenShop("ButtonJewel", "JewelPopup");
            // The default network never fills, so the rewarded video cannot be ready.
            Click("CellShopDiamond#0/buttonAds");
            Assert.True(WaitFor(() => Text("AlertPopup/labelMessage") == "The video is not ready yet."), Screen());

            GoogleMobileAd.Network = new FillNetwork();
            // The game is restarted with the filling network in place before the shop is opened
            // again.
            Restart();
            Click("ButtonJewel");
            Assert.True(WaitFor(() => Singleton<AdsRxManager>.Instance.IsRewardVideoReady(), 30f), Screen());
            Click("CellShopDiamond#0/buttonAds");
            Assert.True(WaitFor(() => Jewels == 1), Screen());
            Assert.Contains("[ads] rewarded video shown", Output);
            // Three more seconds with no further diamond show the reward is paid only once.
            Wait(3f);
            Assert.Equal(1UL, Jewels);
        }

        [Fact]
        public void TheBannerShowsInTheLobbyUntilAdsAreRemovedAndAnInterstitialOnlyAboveLevelFive()
        {
            // Banners fill from the start, but interstitials are held back until later.
            FillNetwork network = new FillNetwork { interstitial = false };
            GoogleMobileAd.Network = network;
            StartGame();
            Click("TutorialPage01/ButtonSkip");
            Assert.True(WaitFor(() => Output.Contains("[ads] banner 1 shown")), Output);

            // a result at level 5 (with the chance on the ad's side) shows no interstitial, one at level 6 does
            Game.UserDataRP.rpExp.Value = 108;
            Result(true);
            Assert.DoesNotContain("[ads] interstitial shown", Output);
            // interstitials failed to load until now; the game tries again every ten seconds
            network.interstitial = true;
            // Eleven seconds is longer than the ten-second retry, so the interstitial has reloaded
            // before the next result.
            Wait(11f);
            Click("buttonGotoLobby");
            Assert.True(WaitFor(() => !Shows("GameResultPopup")), Screen());
            Game.UserDataRP.rpExp.Value = 150;
            Result(true);
            Assert.Contains("[ads] interstitial shown", Output);
            Click("buttonGotoLobby");
            Assert.True(WaitFor(() => !Shows("GameResultPopup")), Screen());

            UM_InAppPurchaseManager.Store = new PaidStore();
            Click("ButtonSetting");
            Assert.True(WaitFor(() => Text("SettingPopup/labelVersion")?.Length > 0), Screen());
            // Only the output written after this point is searched, so an earlier banner line
            // cannot match.
            int from = Output.Length;
            Click("buttonRemoveAds");
            Assert.True(WaitFor(() => Game.UserDataRP.rpRemoveAds.Value && !Shows("buttonRemoveAds")), Screen());
            Assert.Contains("[ads] banner 1 hidden", Output.Substring(from));
        }

        /// <summary>A short game to its result, with the first random draw after the miss set under 30 or not.</summary>
        void Result(bool luckyDraw)
        {
            // Plays a short game and waits for a miss tile before setting the random state for the
            // draw that follows.
            ShortGame("Beethoven-Ode to Joy");
            Assert.True(WaitFor(() => Object.FindObjectsOfType<TileMiss>().Any()), Screen());
            int seed = 0;
            // Seeds 1, 2, 3 and so on are tried until the first Range(0, 100) falls under 30
            // exactly when luckyDraw is true. This search uses up that draw, so InitState runs
            // again with the found seed and the game's next draw repeats it.
            do Random.InitState(++seed); while ((Random.Range(0, 100) < 30) != luckyDraw);
            Random.InitState(seed);
            Assert.True(WaitFor(() => Shows("GameResultPopup/buttonGotoLobby")), Screen());
        }
    }
}
