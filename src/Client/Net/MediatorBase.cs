/*
 * Builds the client's network session, message factory, storage and info proxies and
 * authentication service, and keeps the user's credentials in local storage. Credentials are saved
 * under one key as an int64 user id followed by a length-prefixed token, and GetCredentials reads
 * them back. Authentication events drive the flow: a new token is stored, a successful user switch
 * stores its token and reconnects through DoEnter, and rejected credentials are moved to a backup
 * key. Subclasses supply the info service, user proxy and mute handling.
 */
namespace Client.Net
{
	using System;
	using System.Collections.Generic;
	using System.Text;
	using Common.Net;
	using Common.Net.RPC;
	using Common.Nexus;
	using Common.Nexus.MiniJSON;
	using LocalStorage;
	using Model.Messages;
	using Model.Types;

	public abstract class MediatorBase : IBugEvents, IBugReporter
	{
		private const string CredentialsKey = "Credentials";

		/// <summary>
		/// Creates the session, the storage and info proxies and the authentication service, whose
		/// events (code 3) are handled here.
		/// </summary>
		protected MediatorBase(IClientContextBase context, int version, string rootKey, Func<ILogger, int, ByteReader, IMessageBody> makeBody)
		{
			this.Context = context;
			this.LogFactory = context.CreateLogFactory();
			this._log = LogMaker.GetClassLogger(this.LogFactory, typeof(MediatorBase));
			this.Session = new Session(this.LogFactory, context, this);
			this.MessageFactory = new MessageFactory(this.LogFactory, makeBody);
			this.StorageProxy = new StorageProxy(this);
			this.InfoProxy = new InfoServiceProxy(this);
			this.Auth = new AuthService(this, version, new AuthenticationProxy(this.Session, ObjectId.None), rootKey);
			this.Auth.Authed += this.Authed;
			this.Auth.TokenChanged += this.StoreCredentials;
			this.Auth.Switched += this.Switched;
			this.Session.ListenHandler(3, new AuthenticationEventsHandler(this.Auth, this._log));
		}

		public event Action Enter;

		public event Action<string, string> BugEx;

		public event Action<string> Bug;

		public void Enqueue(Action action, TimeSpan delay = default(TimeSpan))
		{
			Context.Enqueue(action, delay);
		}

		public Messages CreateMessages(int list)
		{
			return new Messages(this.LogFactory, this.StorageProxy, this.MessageFactory, this.InfoProxy, list);
		}

		public void Report(string message)
		{
			this._log.Error("BUG: {0}", message);
			if (this.Bug != null)
			{
				this.Bug(message);
			}
		}

		/// <summary>
		/// Returns null for unknown keys, and also before SetClientSettings has run.
		/// </summary>
		public object ClientSettings(string key)
		{
			object obj;
			if (this._clientSettings != null && this._clientSettings.TryGetValue(key, out obj))
			{
				return obj;
			}
			return null;
		}

		internal void SetClientSettings(string clientSettings)
		{
			if (string.IsNullOrEmpty(clientSettings))
			{
				this._clientSettings = new Dictionary<string, object>();
				return;
			}
			// The top-level JSON value must be an object, otherwise the cast throws.
			this._clientSettings = (Dictionary<string, object>)Json.Deserialize(clientSettings);
		}

		void IBugEvents.BugReportEx(string message, string extra)
		{
			this._log.Error("BUG EX: {0}", message);
			if (this.BugEx != null)
			{
				this.BugEx(message, extra);
			}
		}

		protected internal void DoEnter(string destination = null)
		{
			this._log.Info("DoEnter({0})", destination);
			// Enter is raised before Connect is called.
			if (Enter != null)
				Enter();
			this.Session.Connect(destination);
		}

		internal void Disconnect()
		{
			this.DoDisconnect();
		}

		/// <summary>
		/// Subclasses can override this to add their own teardown around closing the session.
		/// </summary>
		protected virtual void DoDisconnect()
		{
			this.Session.Disconnect();
		}

		/// <summary>
		/// Precedence: an explicitly set AuthData wins, then stored credentials when useStored is
		/// true, then the device id, and last a file-type credential with no data.
		/// </summary>
		internal AuthData GetCredentials(bool useStored)
		{
			if (AuthData != null)
				return AuthData.Value;
			var temp = useStored ? this.Storage.Load(CredentialsKey) : null;
			AuthData data;
			if (temp != null && temp.Length > 0)
			{
				data = ReadCredentials(temp);
				this._log.Info("Load stored credentials for {0}", data.Id);
			}
			else
			{
				data = new AuthData();
				data.Id = ObjectId.None;
				var id = this.Context.DeviceId;
				if (id != null)
				{
					this._log.Info("Using device id: '{0}'", id);
					data.Type = UserCredentialsType.DeviceId;
					data.Data = Encoding.UTF8.GetBytes(id);
				}
				else
				{
					this._log.Info("New authentication with file");
					data.Type = UserCredentialsType.File;
					data.Data = null;
				}
			}
			return data;
		}

		private static AuthData ReadCredentials(byte[] temp)
		{
			// Reads the layout written by StoreCredentials; stored credentials always come back as
			// file type, however they were first obtained.
			var reader = new ByteReader(temp);
			return new AuthData
			{
				Id = new ObjectId(reader.ReadInt64()),
				Type = UserCredentialsType.File,
				Data = reader.ReadBytesWithLen()
			};
		}

		private void StoreCredentials(ObjectId user, byte[] token)
		{
			var writer = ThisThread.Writer();
			writer.WriteInt64(user.Value);
			writer.WriteBytesWithLen(token);
			// Only the bytes up to Position are stored, since the thread writer's buffer can be
			// longer.
			this.Storage.Store(CredentialsKey, writer.Data, 0, writer.Position);
		}

		private void Authed(AuthResult result)
		{
			// Rejected stored credentials are copied to a backup key built from the user id, and
			// the main key is overwritten with zero bytes. The next GetCredentials then sees an
			// empty value and falls back to the device id or a file credential.
			if (result == AuthResult.UnknownCredentials)
			{
				var temp = this.Storage.Load(CredentialsKey);
				if (temp != null && temp.Length > 0)
				{
					var data = ReadCredentials(temp);
					this.Storage.Store("Credentials_" + data.Id, temp, 0, temp.Length);
					this.Storage.Store(CredentialsKey, temp, 0, 0);
				}
			}
		}

		private void Switched(ObjectId user, byte[] token)
		{
			// An invalid user means the switch failed, so nothing is stored and no reconnect
			// happens.
			if (user.Valid)
			{
				this.StoreCredentials(user, token);
				this.DoEnter();
			}
			else
			{
				this._log.Warn("Switch failed");
			}
		}

		private readonly ILogger _log;

		public readonly Session Session;

		protected internal readonly IClientContextBase Context;

		public readonly MessageFactory MessageFactory;

		public readonly IStorage StorageProxy;

		internal readonly IInfoService InfoProxy;

		public readonly LogMaker.Factory LogFactory;

		public readonly AuthService Auth;

		/// <summary>
		/// When set, GetCredentials returns this instead of stored or device credentials.
		/// </summary>
		public AuthData? AuthData;

		private IStorage _storage;

		private Dictionary<string, object> _clientSettings;

		public abstract IInfoService InfoService { get; }

		public abstract IUserBase UserBaseProxy { get; }

		public IStorage Storage
		{
			get
			{
				// Storage is created on first use, not in the constructor.
				if (this._storage == null)
				{
					this._storage = this.Context.CreateStorage();
				}
				return this._storage;
			}
		}

		public abstract void Muted(DateTime muteEnd);
	}
}
