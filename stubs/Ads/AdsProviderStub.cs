// Stands in for the ad networks' SDKs (AdColony, AdMob, Unity Ads): they don't run here, so no
// video ever loads, and a show ends at once without a reward.
using System;

namespace Unity.Ads
{
	public abstract class AdsProviderStub : IAdsProvider
	{
		private bool _inited;

		protected AdsProviderStub(string name, AdsChannel channel)
		{
			Name = name;
			Channel = channel;
		}

		public string Name { get; private set; }
		public AdsChannel Channel { get; private set; }
		public bool IsReady { get { return false; } }

		public event Action<IAdsProvider> OnInit;
		public event Action<IAdsProvider> OnLoaded;
		public event Action<IAdsProvider, bool, string, float> OnReward;

		public void Preload()
		{
			if (_inited)
				return;
			_inited = true;
			if (OnInit != null)
				OnInit(this);
		}

		public void Show()
		{
			if (OnReward != null)
				OnReward(this, false, null, 0);
		}

		public void Hide()
		{
		}

		public void OnPause(bool paused)
		{
		}
	}

	public class AdColonyAdapter : AdsProviderStub
	{
		public AdColonyAdapter(string appId, string[] zoneIds) : base("adcolony", AdsChannel.Adcolony) { }
	}

	public class AdmobAdapter : AdsProviderStub
	{
		public AdmobAdapter(string adUnitId, bool debug) : base("admob", AdsChannel.Admob) { }
	}

	public class UnityAdsAdapter : AdsProviderStub
	{
		public UnityAdsAdapter(string gameId, string placement, bool debug) : base("unityads", AdsChannel.UnityAds) { }
	}
}
