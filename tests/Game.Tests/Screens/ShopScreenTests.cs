/*
 * Drives the shop screen of a running home world through its buttons and checks the result in the
 * player's gems, steam, payments and offers. Each test opens a ScreenWorld, clicks through the
 * home layer, ShopLayer and MessageBoxLayer, and uses RunUntil to wait for scene changes and
 * server replies. Billing.Paid is set to true only inside try blocks and set back to false in
 * finally. AfterHalfASecond separates two buy clicks so the second is not dropped, and
 * BuilderOffer builds a second builder and starts the builder offer.
 */
using System.Linq;
using BelriNex.Model.Config;
using BelriNex.Model.Types;
using BelriNex.Model.User;
using BelriNex.Unity.Game;
using BelriNex.Unity.Game.Common;
using BelriNex.Unity.Game.Ui;
using BelriNex.Unity.Game.Ui.Home;
using Common.Geometry;
using GameServer;
using UnityEngine;
using Xunit;

namespace Game.Tests.Screens
{
    public class ShopScreenTests
    {
        [Fact]
        public void TheShopsShieldBoughtForGemsShieldsTheBase()
        {
            using (var world = ScreenWorld.Home())
            {
                // Read before any click, so the price can be checked as a difference.
                int gems = Share.City.Resources.Value.Gems;

                // The shield control of the home layer opens the shop over the home, which takes
                // some frames, hence the wait.
                Share.PrimaryScenes.HomeScene.Layer.ShieldController.OnBuyShield();
                world.RunUntil(() => Share.Scenes.TopScene is ShopScene);
                // The first button in the category opened from the shield control buys the shield;
                // OnAction on the message box confirms it.
                Object.FindObjectOfType<ShopLayer>().CategoryContent.content.GetComponentInChildren<ShopButton>().OnClick();
                Object.FindObjectOfType<MessageBoxLayer>().OnAction();
                // The shield is up once its end time lies past the user's now, which holds only
                // after the server's reply is applied.
                world.RunUntil(() => Share.User.Shield > Share.User.Now);

                // Exactly 100 gems were spent, and the shop has closed.
                Assert.Equal(gems - 100, (int)Share.City.Resources.Value.Gems);
                Assert.False(Share.Scenes.TopScene is ShopScene);
            }
        }

        [Fact]
        public void AGemPackFromTheShopGoesToTheStoreWhichLeavesItUnpaid()
        {
            using (var world = ScreenWorld.Home())
            {
                int gems = Share.City.Resources.Value.Gems;

                // The gems bar takes clicks from its panel's first frame (Start) on.
                AfterHalfASecond(world);
                // The gems bar of the home layer opens the shop on the category whose first button
                // is a gem pack.
                Share.PrimaryScenes.HomeScene.Layer.ResourcesController[ResourceId.Gems].OnClick();
                world.RunUntil(() => Share.Scenes.TopScene is ShopScene);
                Object.FindObjectOfType<ShopLayer>().CategoryContent.content.GetComponentInChildren<ShopButton>().OnClick();

                // The store leaves the pack unpaid, so gems and payments stay as they were and the
                // overlay waiting for gems does not stay on.
                Assert.Equal(gems, (int)Share.City.Resources.Value.Gems);
                Assert.Equal(0, Share.User.Payments.Count);
                Assert.False(Share.UiEngine.Freezer.GemsWaiting.activeSelf);
            }
        }

        [Fact]
        public void TheTreasuresSteamFillsATenthOfTheStorageForGems()
        {
            using (var world = ScreenWorld.Home())
            {
                int gems = Share.City.Resources.Value.Gems;
                int steam = Share.City.Resources.Value.Steam;

                AfterHalfASecond(world);
                Share.PrimaryScenes.HomeScene.Layer.ResourcesController[ResourceId.Gems].OnClick();
                world.RunUntil(() => Share.Scenes.TopScene is ShopScene);
                // After the two gem packs, the gold and the steam fills.
                Object.FindObjectOfType<ShopLayer>().CategoryContent.content.GetComponentsInChildren<ShopButton>()[3].OnClick();

                // The gem cost is whatever ResourcePrice gives for 200 steam, so the check follows
                // the shop config.
                Assert.Equal(steam + 200, (int)Share.City.Resources.Value.Steam);
                Assert.Equal(gems - Share.ConfigCity.Shop.ResourcePrice(200, ResourceId.Steam), (int)Share.City.Resources.Value.Gems);
            }
        }

        [Fact]
        public void TheShopsSpecialOfferStaysOnWhileTheStoreLeavesItUnpaidAndEndsBoughtOncePaid()
        {
            using (var world = ScreenWorld.Home())
            {
                // Runs before gems are read, so whatever that build takes is already out of the
                // count.
                BuilderOffer();
                int gems = Share.City.Resources.Value.Gems;

                Share.PrimaryScenes.HomeScene.Layer.OnShop();
                world.RunUntil(() => Share.Scenes.TopScene is ShopScene);
                var offer = Object.FindObjectOfType<ShopLayer>().ShopOfferButton;
                Assert.True(offer.activeSelf);
                AfterHalfASecond(world);
                // Billing.Paid is still false: the offer stays current, no gems move and the
                // button stays shown.
                offer.GetComponent<ShopSpecialOfferButton>().OnClick();

                Assert.False(Share.User.Offers.CurrentOffer.IsNone);
                Assert.Equal(gems, (int)Share.City.Resources.Value.Gems);
                Assert.True(offer.activeSelf);

                // A second wait, so this click is not dropped as a repeat of the first.
                AfterHalfASecond(world);
                try
                {
                    // From here the store pays, so the click can complete the offer.
                    Billing.Paid = true;
                    offer.GetComponent<ShopSpecialOfferButton>().OnClick();
                    Assert.True(Share.User.Offers.CurrentOffer.IsNone);
                    // The last entry of PreviousOfferResults is true, the offer ending bought.
                    Assert.True(Share.User.Offers.PreviousOfferResults.Last());
                    Assert.False(offer.activeSelf);
                    // The server pays the store's receipt.
                    world.RunUntil(() => Share.User.Payments.Count > 0);
                }
                finally
                {
                    // Reset even when an assert above fails, so the flag is off again after this
                    // test.
                    Billing.Paid = false;
                }
                // The payment is for builder1plus, not the builder1 that BuilderOffer started.
                Assert.Equal("builder1plus", Share.User.Payments.Value.Single().ItemId);
            }
        }

        [Fact]
        public void ASecondBuilderBeginsTheBuilderOfferWhichShowsInTheShopAndOnTheHomeScreen()
        {
            using (var world = ScreenWorld.Home())
            {
                var home = Assert.IsType<HomeScene>(Share.Scenes.TopScene);
                var count = Share.City.Buildings.Count;
                // OnBeginBuild starts placing a builder and the selection layer's build button
                // confirms it; the wait is for the new building to be counted.
                home.OnBeginBuild(Share.ConfigCity.Building[PlainConfig.Builder]);
                Object.FindObjectOfType<SelectionLayer>().BuildButton.Button.onClick.Invoke();
                world.RunUntil(() => Share.City.Buildings.Count > count);

                home.Layer.OnShop();
                world.RunUntil(() => Share.Scenes.TopScene is ShopScene);
                var shop = Object.FindObjectOfType<ShopLayer>();
                Assert.True(shop.ShopOfferButton.activeSelf);
                // The second builder started the builder1 offer.
                Assert.Equal("builder1", Share.User.Offers.CurrentOffer.GoodId);

                shop.Header.OnClose();
                // Closing the shop returns to the home, whose special offer button shows only
                // after some frames.
                world.RunUntil(() => home.Layer.SpecialOffer.gameObject.activeSelf);
                Assert.True(home.Layer.SpecialOffer.gameObject.activeSelf);
                Assert.Empty(world.Exceptions);
            }
        }

        [Fact]
        public void TheHomeOfferButtonOpensTheOfferAtTheStoresPriceOfItsLot()
        {
            using (var world = ScreenWorld.Home())
            {
                BuilderOffer();

                Share.PrimaryScenes.HomeScene.Layer.OnSpecialOfferClicked();
                // A fixed three frames, not a condition, let the offer scene open and fill in.
                world.Frames(3);

                // Sold as its cheap form (PaymentUtils.PatchOffer).
                var layer = Share.PrimaryScenes.SpecialOfferScene.Layer;
                Assert.Equal("builder1plus", layer.LastOffer.Value.GoodId);
                // The price text is the store's price of the builder1plus lot.
                Assert.Equal("199", layer.Price.text);
                Assert.Same(Share.PrimaryScenes.SpecialOfferScene, Share.Scenes.TopScene);
            }
        }

        [Fact]
        public void LaterOnTheRateMeScreenPutsThePromptOffByTheNextPause()
        {
            using (var world = ScreenWorld.Home())
            {
                var rateMe = Share.PrimaryScenes.RateMeScene;
                // Pushed straight onto the scene stack rather than opened from a home button.
                ShareUtils.Push(rateMe);
                world.RunUntil(() => Share.Scenes.TopScene == rateMe);
                try
                {
                    rateMe.Layer.Later();

                    // Put off once, the prompt comes back two days after registering.
                    Assert.Equal(1, PlayerPrefs.GetInt("rateme_postponed", 0));
                    // Registered one day ago it is not yet time; three days ago it is.
                    Assert.False(RateBelriNex.TimeToRate(System.DateTime.UtcNow - System.TimeSpan.FromDays(1)));
                    Assert.True(RateBelriNex.TimeToRate(System.DateTime.UtcNow - System.TimeSpan.FromDays(3)));
                    // Later also leaves the rate-me scene.
                    Assert.NotSame(rateMe, Share.Scenes.TopScene);
                }
                finally
                {
                    // PlayerPrefs persists across runs, so the key is removed even when an assert
                    // fails.
                    PlayerPrefs.DeleteKey("rateme_postponed");
                }
            }
        }

        // The builder pack is offered to a player with two builders.
        private static void BuilderOffer()
        {
            var builder = Share.ConfigCity.Building[PlainConfig.Builder];
            // FindPlaceForNewBuilding looks for a free spot for the builder around (20, 20) among
            // the city's buildings, and the build goes there unrotated.
            Share.CityService.Build(builder, BuildingPlacementUtils.FindPlaceForNewBuilding(Share.City.Buildings, builder, new FVector(20, 20), null).Value, Rotation.R0);
            // The builder1 offer is started through the client directly, with no UI.
            Share.Client.City.OfferStart(SpecialOffer.FromGood("builder1"));
        }

        // PaymentUtils.GoodsBuy drops a second buy within half a second of real time; each frame
        // moves that time on by at least its step.
        private static void AfterHalfASecond(ScreenWorld world)
        {
            // Real time, not game time, since the buy guard counts real seconds; RunUntil steps
            // frames until it has passed.
            var until = Time.realtimeSinceStartup + 0.5f;
            world.RunUntil(() => Time.realtimeSinceStartup > until);
        }
    }
}
