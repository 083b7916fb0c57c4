/*
 * Forwards each IInfoService call to whatever InfoService the mediator holds at the time of the
 * call, so the proxy follows that instance if it changes.
 */
using System;
using Common.Nexus;
using Model.Types;

namespace Client.Net
{
	public class InfoServiceProxy : IInfoService
	{
		private readonly MediatorBase _mediator;

		public InfoServiceProxy(MediatorBase mediator)
		{
			_mediator = mediator;
		}

		private IInfoService Impl { get { return _mediator.InfoService; }}

		/// <summary>
		/// Add and remove each reach the instance current at that moment, so a handler added before
		/// a change is not removed from the old instance.
		/// </summary>
		public event Action<FullObjectId, IObjectInfo> Updated
		{
			add { Impl.Updated += value; }
			remove { Impl.Updated -= value; }
		}

		public bool Has(FullObjectId id, bool fetch)
		{
			return Impl.Has(id, fetch);
		}

		public bool Missing(FullObjectId id)
		{
			return Impl.Missing(id);
		}

		public FullObjectId MakeUser(ObjectId id)
		{
			return Impl.MakeUser(id);
		}
	}
}
