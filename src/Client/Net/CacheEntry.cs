/*
 * Holds a cached value of type TInfo with its expiry time.
 */
using System;

namespace Client.Net
{
	public class CacheEntry<TInfo>
	{
		public TInfo Info;
		public DateTime Expires;
	}
}
