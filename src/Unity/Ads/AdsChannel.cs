namespace Unity.Ads
{
	/// <summary>
	/// Stored as its number in the saved ads config, so the values must not change.
	/// </summary>
	public enum AdsChannel
	{
		None = 0,
		Adcolony = 1,
		Admob = 2,
		UnityAds = 3,
	}
}
