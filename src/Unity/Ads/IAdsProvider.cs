using System;

namespace Unity.Ads
{
	/// <summary>
	/// One ad network. OnReward tells whether the shown video was watched to its end, with the
	/// reward's type and count.
	/// </summary>
	public interface IAdsProvider
	{
		string Name { get; }
		AdsChannel Channel { get; }
		bool IsReady { get; }

		event Action<IAdsProvider> OnInit;
		event Action<IAdsProvider> OnLoaded;
		event Action<IAdsProvider, bool, string, float> OnReward;

		void Preload();
		void Show();
		void Hide();
		void OnPause(bool paused);
	}
}
