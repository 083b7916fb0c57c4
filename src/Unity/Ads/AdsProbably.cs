namespace Unity.Ads
{
	/// <summary>
	/// One channel of the ads config: a channel with a higher Priority is tried first.
	/// </summary>
	public class AdsProbably
	{
		public AdsChannel Channel;
		public int Priority;
		public string Version;
	}
}
