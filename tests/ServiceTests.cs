/*
 * Tests ads, in-app purchases and leaderboards through the game's managers. Each test begins with
 * Game.Reset and Game.Boot, because the managers are singletons and the recording classes keep
 * static state between tests. Engine.Step advances frames so that deferred work can run. The test
 * then reads the player's currency, window visibility, and what Appodeal, UnityPurchasing and
 * VkLeaderboards recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AppodealAds.Unity.Api;
using Assets;
using UnityEngine;
using UnityEngine.Purchasing;
using VK;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Ads through AdManager and the windows that show them, on the Appodeal stand-in.
    /// </summary>
    public class AdTests
    {
        /// <summary>
        /// Both windows hear the same finish event, but only the one that called ShowRewardedVideo
        /// is paid and closed. Restore takes energy from 2 to 5 and leaves money at 300; AddMoney
        /// then takes money from 300 to 400 and leaves energy at 5.
        /// </summary>
        [Fact]
        public void ARewardedVideoPaysOnlyTheWindowThatStartedIt()
        {
            Game.Reset();
            Game.Boot();
            var restore = Game.Make<RestoreEnergy>("RestoreEnergy");
            var addMoney = Game.Make<AddMoney>("AddMoney");
            // -1 marks a listener that never ran, so the check below cannot pass on a default of
            // 0.
            float volumeDuringVideo = -1;
            AdManager.Instance.rewardedVideoFinishEvent.AddListener(() => volumeDuringVideo = AudioListener.volume);
            Game.Player.Currency.Energy = 2;

            restore.ShowRewardedVideo();
            Engine.Step();

            Assert.Equal(5, Game.Player.Currency.Energy);
            Assert.Equal(300, Game.Player.Currency.Money);
            Assert.False(restore.gameObject.activeSelf);
            Assert.True(addMoney.gameObject.activeSelf);
            // Sound is muted while the video plays and set back to 1 afterwards.
            Assert.Equal(0, volumeDuringVideo);
            Assert.Equal(1, AudioListener.volume);

            addMoney.ShowRewardedVideo();
            Engine.Step();

            Assert.Equal(400, Game.Player.Currency.Money);
            Assert.Equal(5, Game.Player.Currency.Energy);
            Assert.False(addMoney.gameObject.activeSelf);
        }

        /// <summary>
        /// With _disableAds set, nothing shows even though PlayTimesUntilAdShown is 3. Once ads are
        /// allowed again, opening the garage shows the video and sets the counter back to 0.
        /// </summary>
        [Fact]
        public void ASkippableVideoShowsOnlyWhenDue()
        {
            Game.Reset();
            Scenes.Garage();
            Game.Boot();
            Assert.DoesNotContain(Appodeal.SKIPPABLE_VIDEO, Appodeal.Shown);

            Game.Player.Statistics.PlayTimesUntilAdShown = 3;
            Game.Player.Currency._disableAds = true;
            AdManager.Instance.ShowSkippableVideo();
            Assert.DoesNotContain(Appodeal.SKIPPABLE_VIDEO, Appodeal.Shown);

            Game.Player.Currency._disableAds = false;
            Scenes.OpenGarage(0, 0);
            Assert.Contains(Appodeal.SKIPPABLE_VIDEO, Appodeal.Shown);
            Assert.Equal(0, Game.Player.Statistics.PlayTimesUntilAdShown);
        }

        [Fact]
        public void BannerAndInterstitialShowWhenLoaded()
        {
            Game.Reset();
            Game.Boot();
            AdManager.Instance.ShowBanner();
            Assert.True(Appodeal.BannerVisible);
            AdManager.Instance.HideBanner();
            Assert.False(Appodeal.BannerVisible);
            AdManager.Instance.ShowInterstitial();
            Assert.Contains(Appodeal.INTERSTITIAL, Appodeal.Shown);
        }
    }

    /// <summary>
    /// The shop through Purchaser, on the store stand-in that never pays.
    /// </summary>
    public class PurchaseTests
    {
        /// <summary>
        /// Purchaser keeps its store in static fields whose names start with m_Store, and these
        /// live as long as the process. Nulling each one by reflection starts every test from an
        /// uninitialized store.
        /// </summary>
        private static Purchaser NewShop()
        {
            // A new process has no store yet.
            foreach (var field in typeof(Purchaser).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.Name.StartsWith("m_Store")))
            {
                field.SetValue(null, null);
            }
            return Game.Make<Purchaser>("Shop");
        }

        /// <summary>
        /// A purchase asked for before the store has initialized is not passed on. After one frame
        /// the store is up; a second Purchaser shares the static fields, so initialization is
        /// counted once. Money stays at 300 because nothing is paid.
        /// </summary>
        [Fact]
        public void APurchaseReachesTheStoreOnceStartedAndStaysUnpaid()
        {
            Game.Reset();
            Game.Boot();
            var shop = NewShop();
            shop.BuyProductID(Purchaser.kProductIDConsumable);
            Assert.Null(UnityPurchasing.LastPurchaseAttempt);

            Engine.Step();
            Game.Make<Purchaser>("SecondShop");
            Engine.Step();
            Assert.Equal(1, UnityPurchasing.InitializeCount);

            shop.BuyProductID("no_such_product");
            Assert.Null(UnityPurchasing.LastPurchaseAttempt);
            shop.BuyProductID(Purchaser.kProductIDConsumable);
            Assert.Equal(Purchaser.kProductIDConsumable, UnityPurchasing.LastPurchaseAttempt.definition.id);
            Assert.Equal(300, Game.Player.Currency.Money);
        }

        /// <summary>
        /// ProcessPurchase is called directly with finished purchases. The two consumables add 2000
        /// and 4500 to the starting 300. The first subscription adds 7000 and unlimited energy, and
        /// swaps its buy button for the second's. Buying the second subscription turns on the
        /// multiplier and hides _line.
        /// </summary>
        [Fact]
        public void AProcessedPurchaseCreditsItsProduct()
        {
            Game.Reset();
            Game.Boot();
            var shop = NewShop();
            Func<string, PurchaseEventArgs> paid = id => new PurchaseEventArgs(new Product(new ProductDefinition(id, id), true));

            shop.ProcessPurchase(paid(Purchaser.kProductIDConsumable));
            shop.ProcessPurchase(paid(Purchaser.kProductIDConsumable2));
            Assert.Equal(300 + 2000 + 4500, Game.Player.Currency.Money);

            shop.ProcessPurchase(paid(Purchaser.kProductIDSubscription));
            Assert.True(Game.Player.Currency._unlimitedEnergy);
            Assert.Equal(300 + 2000 + 4500 + 7000, Game.Player.Currency.Money);
            Assert.False(shop._shopSubscriptionBuyButton.activeSelf);
            Assert.True(shop._shopSubscription2BuyButton.activeSelf);

            shop.ProcessPurchase(paid(Purchaser.kProductIDSubscription2));
            Assert.True(Game.Player.Currency._currencyMultiplier);
            Assert.False(shop._shopSubscription2BuyButton.activeSelf);
            Assert.False(shop._line.activeSelf);
        }

        /// <summary>
        /// The finally block puts the real Console.Out back even if a restore call throws, so the
        /// capture never swallows output from later tests.
        /// </summary>
        [Fact]
        public void RestoringPurchasesIsNotSupportedOffApplePlatforms()
        {
            Game.Reset();
            Game.Boot();
            var shop = NewShop();
            Engine.Step();
            var log = new StringWriter();
            var console = Console.Out;
            Console.SetOut(log);
            try
            {
                shop.RestorePurchases();
                PlayerManager.Instance.RestorePurchases();
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("Not supported on this platform", log.ToString());
        }
    }

    /// <summary>
    /// Leaderboards as SocialManager sets them up, on the VK stand-in.
    /// </summary>
    public class LeaderboardTests
    {
        [Fact]
        public void OnceThePlayerHasAnIdTheBoardsTakeSubmissions()
        {
            Game.Reset();
            Game.Boot();
            Assert.False(SocialManager.Instance.Initialized);

            // The sign-in that gives the player an id is not part of this code.
            typeof(Player).GetProperty("ID").SetValue(Game.Player, "player-1");
            // With FrameTime at 1, each step counts as one second; the energy test's 61 steps for
            // a minute rely on the same.
            Engine.FrameTime = 1;
            Engine.Step(11);

            Assert.True(SocialManager.Instance.Initialized);
            var boards = SocialManager.Instance.Leaderboards;
            Assert.True(boards.SubmitCampaign(1, TimeSpan.FromSeconds(70)));
            Assert.True(boards.SubmitCampaign(2, TimeSpan.FromSeconds(90)));
            Assert.True(boards.SubmitKills(12));
            Assert.True(boards.SubmitSurvival(420.5f));
            // Each level's times and the kills go to boards of their own.
            Assert.Equal(new object[] { TimeSpan.FromSeconds(70) }, VkLeaderboards.Posted("level1"));
            Assert.Equal(new object[] { TimeSpan.FromSeconds(90) }, VkLeaderboards.Posted("level2"));
            // Kills are posted as a long: a boxed int 12 would not equal the boxed 12L in the
            // compared array.
            Assert.Equal(new object[] { 12L }, VkLeaderboards.Posted("kills"));
            Assert.Equal(new object[] { 420.5f }, VkLeaderboards.Posted("survival"));
        }
    }
}
