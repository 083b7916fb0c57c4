using System;
using System.Collections.Generic;
using Common.Nexus.MiniJSON;

namespace Unity.Ads
{
	public static class AdsParser
	{
		/// <summary>
		/// Reads {"version": "7", "channels": {"admob": 2, "unityads": 1}}; channel names are those
		/// of AdsChannel, in any case. Returns null for text that is no such config.
		/// </summary>
		public static AdsProbably[] Parse(string json)
		{
			var root = string.IsNullOrEmpty(json) ? null : Json.Deserialize(json) as Dictionary<string, object>;
			if (root == null)
				return null;
			object version, channels;
			root.TryGetValue("version", out version);
			if (!root.TryGetValue("channels", out channels) || !(channels is Dictionary<string, object>))
				return null;
			var list = new List<AdsProbably>();
			foreach (var c in (Dictionary<string, object>)channels)
			{
				AdsChannel channel;
				if (Enum.TryParse(c.Key, true, out channel) && channel != AdsChannel.None)
					list.Add(new AdsProbably { Channel = channel, Priority = Convert.ToInt32(c.Value), Version = Convert.ToString(version) });
			}
			return list.ToArray();
		}
	}
}
