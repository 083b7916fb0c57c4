/*
 * Caches decoded info objects of one kind by id, and each entry lives three minutes from its last
 * Upsert. Fetch serves a fresh entry at once. Otherwise it adds the caller's callback to
 * _requesting and asks the informer only on the first request for that id, so overlapping requests
 * share one round trip. Upsert stores the result, or marks the id missing when no data came, and
 * Notify then runs the queued callbacks and raises Updated. Load empties all three collections.
 */
namespace Client.Net
{
	using System;
	using System.Collections.Generic;
	using Common.Net;
	using Common.Nexus;
	using Model;
	using Model.Types;

	public class KindCache<TInfo> : IKindCache
		where TInfo : IObjectInfo
	{
		public event Action<ObjectId, TInfo> Updated;

		public KindCache(LogMaker.Factory logFactory, IInformerBase informer, int kind, Func<ByteReader, TInfo> read)
		{
			_log = LogMaker.GetClassLogger(logFactory, "Client.Net.KindCache");
			_informer = informer;
			_kind = kind;
			_read = read;
		}

		public int Kind
		{
			get
			{
				return _kind;
			}
		}

		/// <summary>
		/// Returns true only when a fresh entry is cached, and then the callback runs at once; on
		/// false the callback runs later from Notify, if ever.
		/// </summary>
		public bool Fetch(ObjectId id, Action<TInfo> callback)
		{
			_log.Debug("Fetch({0})", id);
			if (id == ObjectId.None)
			{
				_log.Error("Fetch none {0}: {1}", _kind, Environment.StackTrace);
				return false;
			}

			CacheEntry<TInfo> entry;
			if (_cache.TryGetValue(id, out entry))
			{
				// An expired entry is dropped so control falls through to a new request.
				if (DateTime.UtcNow >= entry.Expires)
				{
					_cache.Remove(id);
				}
				else
				{
					if (callback != null)
					{
						callback(entry.Info);
					}

					return true;
				}
			}

			List<Action<TInfo>> list;
			// A request for this id is already pending, so the callback joins its queue instead of
			// sending a second request.
			if (_requesting.TryGetValue(id, out list))
			{
				if (callback != null)
				{
					// The first request stored null if it was made without a callback.
					if (list == null)
					{
						_requesting[id] = list = new List<Action<TInfo>>();
					}

					list.Add(callback);
				}

				return false;
			}

			if (callback != null)
			{
				list = new List<Action<TInfo>> { callback };
				_requesting.Add(id, list);
			}
			else
			{
				_requesting.Add(id, null);
			}

			_informer.GetInfo(_kind, id);
			return false;
		}

		public bool Fetch(ObjectId id)
		{
			return this.Fetch(id, null);
		}

		public bool Missing(ObjectId id)
		{
			return _missing.Contains(id);
		}

		public bool Has(ObjectId id, bool fetch = true)
		{
			if (id == ObjectId.None) return false;

			// Only presence is checked here, not expiry.
			if (id == _customId || _cache.ContainsKey(id)) return true;

			if (fetch)
			{
				this.Fetch(id);
			}

			return false;
		}

		public void Reset(ObjectId id)
		{
			if (id.Valid)
				_cache.Remove(id);
		}

		public TInfo Get(ObjectId id, bool fetch = true)
		{
			if (!id.Valid)
			{
				return default(TInfo);
			}

			if (id == _customId)
			{
				return _customFactory();
			}

			CacheEntry<TInfo> entry;
			if (_cache.TryGetValue(id, out entry))
			{
				// A stale entry is still returned this time while a refresh starts; newer data
				// reaches the caller only through Updated.
				if (fetch && (entry.Expires < DateTime.UtcNow))
				{
					this.Fetch(id);
				}

				return entry.Info;
			}

			if (fetch)
			{
				this.Fetch(id);
			}

			return default(TInfo);
		}

		public void Load()
		{
			_cache.Clear();
			_missing.Clear();
			_requesting.Clear();
		}

		public void Upsert(TInfo info)
		{
			// Each Upsert restarts the three-minute lifetime, whether the id was cached before or
			// not.
			this._cache[info.Id] = new CacheEntry<TInfo>
			{
				Info = info,
				Expires = DateTime.UtcNow + TimeSpan.FromMinutes(3.0)
			};
			this.Notify(info.Id, info);
		}

		public void Upsert(ObjectId id, byte[] data)
		{
			if (data != null)
			{
				using (var reader = ThisThread.Reader(data))
				{
					var info = _read(reader);
					this.Upsert(info);
				}
			}
			else
			{
				_log.Warn("No info for: {0}", id);
				// A null payload records the id as missing, and queued callbacks receive
				// default(TInfo).
				_missing.Add(id);
				Notify(id);
			}
		}

		public void CustomInfo(ObjectId id, Func<TInfo> factory)
		{
			_customId = id;
			_customFactory = factory;
		}

		private void Notify(ObjectId id, TInfo info = default(TInfo))
		{
			List<Action<TInfo>> list;
			if (_requesting.TryGetValue(id, out list))
			{
				// The pending entry is removed before callbacks run, so a callback that calls
				// Fetch again never adds to the list being iterated.
				_requesting.Remove(id);
				if (list != null)
				{
					foreach (Action<TInfo> action in list)
					{
						action(info);
					}
				}
			}

			if (Updated != null)
			{
				Updated(id, info);
			}
		}

		private readonly ILogger _log;

		private readonly IInformerBase _informer;

		private readonly int _kind;

		private readonly Func<ByteReader, TInfo> _read;

		private readonly Dictionary<ObjectId, CacheEntry<TInfo>> _cache = new Dictionary<ObjectId, CacheEntry<TInfo>>();

		private ObjectId _customId = ObjectId.None;

		private Func<TInfo> _customFactory;

		private readonly HashSet<ObjectId> _missing = new HashSet<ObjectId>();

		/// <summary>
		/// Maps ids with a request in flight to their waiting callbacks; a null list means the
		/// request was sent without a callback.
		/// </summary>
		private readonly Dictionary<ObjectId, List<Action<TInfo>>> _requesting = new Dictionary<ObjectId, List<Action<TInfo>>>();
	}
}
