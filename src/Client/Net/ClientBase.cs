/*
 * Gives client code a facade over a MediatorBase: connection state, entering, disconnecting,
 * stored auth data and purchases are all read from, or passed to, the mediator and its session.
 */
using System;
using Common.Net;
using Common.Nexus;

namespace Client.Net
{
	public abstract class ClientBase
	{
		private readonly ILogger _log;
		protected readonly MediatorBase Mediator;

		protected ClientBase(MediatorBase mediator)
		{
			Mediator = mediator;
			_log = LogMaker.GetClassLogger(mediator.LogFactory, typeof(ClientBase));
		}

		public LogMaker.Factory LogFactory { get { return Mediator.LogFactory; } }

		protected Session Session { get { return Mediator.Session; } }

		public bool SessionActive { get { return Session.Active; } }
		public bool HasConnection { get { return Session.IsConnected; } }

		public string SessionEndPoint { get { return Session.EndPoint; } }

		/// <summary>
		/// Handlers attach directly to the current session's Disconnected event, so removal must
		/// happen while the mediator still holds that same session.
		/// </summary>
		public event Action Disconnected
		{
			add { Mediator.Session.Disconnected += value; }
			remove { Mediator.Session.Disconnected -= value; }
		}

		public void Enter()
		{
			Mediator.DoEnter(null);
		}

		public void Disconnect()
		{
			_log.Debug("Disconnect()");
			Mediator.Disconnect();
		}

		public AuthData? AuthData
		{
			get { return Mediator.AuthData; }
			set { Mediator.AuthData = value; }
		}

		public void Purchase(UserCredentialsType type, string receipt)
		{
			Mediator.UserBaseProxy.Purchase(type, receipt);
		}
		 
		public void StartPurchase(UserCredentialsType type, string data)
		{
			Mediator.UserBaseProxy.StartPurchase(type, data);
		}

		/// <summary>
		/// Only reads the Storage property, and logs an error when it is null.
		/// </summary>
		public void PingStorage()
		{
			var storage = Mediator.Storage;
			if (storage == null)
				_log.Error("Null storage");
		}
	}
}
