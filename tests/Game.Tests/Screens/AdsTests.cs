/*
 * Tests the rewarded-video layer: what AdsHelper answers where ads cannot run, how AdsController
 * picks among registered providers by configured priority and handles a reward, and how AdsParser
 * reads channel priorities from JSON. ReadyProvider is always ready, and its Watched raises the
 * reward that ends a show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Ads;
using Xunit;

namespace Game.Tests.Screens
{
	public class AdsTests
	{
		private class ReadyProvider : IAdsProvider
		{
			public ReadyProvider(AdsChannel channel) { Channel = channel; }
			public string Name { get { return Channel.ToString(); } }
			public AdsChannel Channel { get; private set; }
			public bool IsReady { get { return true; } }
			public bool Shown;
			public event Action<IAdsProvider> OnInit;
			public event Action<IAdsProvider> OnLoaded;
			public event Action<IAdsProvider, bool, string, float> OnReward;
			public void Preload() { }
			public void Show() { Shown = true; }
			public void Hide() { }
			public void OnPause(bool paused) { }
			/// <summary>
			/// Reports a successful reward of "gems", count 5.
			/// </summary>
			public void Watched() { OnReward(this, true, "gems", 5); }
		}

		/// <summary>
		/// The highest number wins. No provider is added for the priority-3 channel in the ranking
		/// test, so that channel is passed over.
		/// </summary>
		private static readonly AdsProbably[] Config =
		{
			new AdsProbably { Channel = AdsChannel.Adcolony, Priority = 3 },
			new AdsProbably { Channel = AdsChannel.Admob, Priority = 2 },
			new AdsProbably { Channel = AdsChannel.UnityAds, Priority = 1 },
		};

		[Fact]
		public void ARewardedVideoAskedForWhereAdsDontRunGivesNoReward()
		{
			bool? rewarded = null;
			// The callback runs before Show returns, with false.
			BelriNex.Unity.Game.Common.AdsHelper.Show(success => rewarded = success, 1);

			Assert.False(rewarded);
			Assert.False(BelriNex.Unity.Game.Common.AdsHelper.IsShow);
		}

		[Fact]
		public void TheAdNetworksStandInsHaveNoVideoSoTheRewardFails()
		{
			var controller = new AdsController();
			controller.AddProvider(new AdmobAdapter("unit", false));
			controller.AddProvider(new AdColonyAdapter("app", new[] { "zone" }));
			controller.AddProvider(new UnityAdsAdapter("game", "rewardedVideo", false));
			var rewards = new List<bool>();
			controller.OnReward += (provider, success, type, count) => rewards.Add(success);

			controller.PreloadAll();
			controller.Show(Config);

			// None of the three adapters is ready here. Show therefore ends at once, with exactly
			// one failed reward and nothing showing.
			Assert.False(controller.IsReady);
			Assert.Equal(new[] { false }, rewards);
			Assert.Equal(AdsChannel.None, controller.ShowNow);
		}

		[Fact]
		public void TheReadyNetworkRankedHighestShowsAndItsRewardEndsTheShow()
		{
			var controller = new AdsController();
			var admob = new ReadyProvider(AdsChannel.Admob);
			var unity = new ReadyProvider(AdsChannel.UnityAds);
			// The lower-ranked provider is added first, so the pick must come from Config's
			// priorities and not from the order of adding.
			controller.AddProvider(unity);
			controller.AddProvider(admob);
			IAdsProvider rewarded = null;
			controller.OnReward += (provider, success, type, count) => rewarded = success ? provider : null;

			controller.Show(Config);
			Assert.True(admob.Shown);
			Assert.False(unity.Shown);
			Assert.Equal(AdsChannel.Admob, controller.ShowNow);

			// A successful reward both reaches the handler and ends the show.
			admob.Watched();
			Assert.Same(admob, rewarded);
			Assert.Equal(AdsChannel.None, controller.ShowNow);
			Assert.True(controller.LastBannerCloseTime >= controller.LastBannerOpenTime);
		}

		[Fact]
		public void TheConfigParserReadsChannelsAndRefusesOtherText()
		{
			// Channel names match regardless of case. None and unknown names are dropped, the rest
			// keep their JSON order, and the version is copied onto every entry.
			var config = AdsParser.Parse("{\"version\": \"7\", \"channels\": {\"UnityAds\": 4, \"admob\": 1, \"none\": 9, \"other\": 2}}");

			Assert.Equal(new[] { AdsChannel.UnityAds, AdsChannel.Admob }, config.Select(c => c.Channel).ToArray());
			Assert.Equal(new[] { 4, 1 }, config.Select(c => c.Priority).ToArray());
			Assert.All(config, c => Assert.Equal("7", c.Version));
			// Text that is not JSON, or JSON without channels, gives null.
			Assert.Null(AdsParser.Parse("not json"));
			Assert.Null(AdsParser.Parse("{\"version\": \"7\"}"));
		}
	}
}
