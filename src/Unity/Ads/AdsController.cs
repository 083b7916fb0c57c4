/*
 * Holds the ad providers and shows a rewarded video through one of them. AddProvider subscribes to
 * each provider's reward, so every reward reaches OnReward. Show remembers the chosen provider in
 * _showing until that provider's reward arrives or Hide runs. Either of those clears it through
 * Closed and stamps the close time. Focus changes reach the providers as pauses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Ads
{
	/// <summary>
	/// Shows a rewarded video through the ready provider that the config ranks highest, and
	/// reports its end through OnReward.
	/// </summary>
	public class AdsController
	{
		private readonly List<IAdsProvider> _providers = new List<IAdsProvider>();
		private IAdsProvider _showing;

		public event Action<IAdsProvider, bool, string, float> OnReward;

		public AdsChannel ShowNow { get { return _showing == null ? AdsChannel.None : _showing.Channel; } }
		public bool IsReady { get { return _providers.Any(p => p.IsReady); } }
		public DateTime LastBannerOpenTime { get; private set; }
		public DateTime LastBannerCloseTime { get; private set; }

		public void AddProvider(IAdsProvider provider)
		{
			_providers.Add(provider);
			provider.OnReward += Rewarded;
		}

		public void PreloadAll()
		{
			foreach (var provider in _providers)
			{
				if (!provider.IsReady)
					provider.Preload();
			}
		}

		/// <summary>
		/// With no provider of the config ready, the first provider reports a failed reward at once.
		/// </summary>
		public void Show(AdsProbably[] config)
		{
			// Example: for config {A priority 1, B priority 5}, where B's provider is not ready
			// and A's is, B maps to null and A's provider is picked; equal priorities keep their
			// config order.
			var provider = config.OrderByDescending(c => c.Priority)
				.Select(c => _providers.FirstOrDefault(p => p.Channel == c.Channel && p.IsReady))
				.FirstOrDefault(p => p != null);
			if (provider == null)
			{
				// With no providers at all, no failure is reported.
				if (_providers.Count > 0 && OnReward != null)
					OnReward(_providers[0], false, null, 0);
				return;
			}
			_showing = provider;
			LastBannerOpenTime = DateTime.UtcNow;
			provider.Show();
		}

		public void Hide()
		{
			if (_showing == null)
				return;
			_showing.Hide();
			Closed();
		}

		public void OnDestroy()
		{
			Hide();
		}

		public void OnApplicationFocus(bool focused)
		{
			OnApplicationPause(!focused);
		}

		public void OnApplicationPause(bool paused)
		{
			foreach (var provider in _providers)
				provider.OnPause(paused);
		}

		private void Rewarded(IAdsProvider provider, bool success, string type, float count)
		{
			// A reward from a provider other than the one showing is still forwarded, but it
			// leaves _showing unchanged.
			if (provider == _showing)
				Closed();
			if (OnReward != null)
				OnReward(provider, success, type, count);
		}

		private void Closed()
		{
			_showing = null;
			LastBannerCloseTime = DateTime.UtcNow;
		}
	}
}
