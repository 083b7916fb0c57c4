/*
 * Holds the stolen Resources and an int star count for a campaign level.
 */
using System;
using Common.Nexus;
using BelriNex.Model.Config;
using BelriNex.Model.Types;

namespace BelriNex.Model.Pve
{
	public struct CampaignLevelStatus
	{
		[Version(1, 0)]
		public Resources Stolen;
		public int Stars;
	};
}
