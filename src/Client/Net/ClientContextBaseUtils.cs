/*
 * Adds an overload that queues an action with zero delay.
 */
using System;
using Common.Nexus;

namespace Client.Net
{
	public static class ClientContextBaseUtils
	{
		public static void Enqueue(this IClientContextBase context, Action action)
		{
			context.Enqueue(action, TimeSpan.Zero);
		} 
	}
}
