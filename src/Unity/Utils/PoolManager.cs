/*
 * Keeps pools of inactive instances per prefab and hands them out, mapping each spawned instance
 * back to its prefab so it can be returned, reparented or destroyed. Instances are created in
 * SetPoolMinCount from a temporarily deactivated prefab, taken in GetFromPool, and put back
 * through ReturnToPool or ReturnAllToPool. An object returned that this manager never spawned is
 * destroyed. PoolOne and PooledObject are thin handles bound to one manager, and an optional
 * PoolLogger records idle counts.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Unity.Utils {
	public class PoolManager {
		/// <summary>
		/// Instances of a prefab carrying this component receive the owning manager as soon as they
		/// are created in SetPoolMinCount.
		/// </summary>
		public interface IEffectWithAutoReturn {
			void SetParentPool(PoolManager pool);
			void Destroy();
		}
		
		/// <summary>
		/// Destroy returns the object and clears Model. Because this is a struct, each copy keeps
		/// its own Model, so after Destroy on one copy the others still point at the returned
		/// object.
		/// </summary>
		public struct PooledObject {
			public GameObject Model;
			readonly PoolManager _pool;

			internal PooledObject(GameObject o, PoolManager pool) {
				Model = o;
				_pool = pool;
			}

			public bool IsPooled {
				get {
					// True only while the object is out of the pool. Once it is returned, it
					// leaves the spawned map.
					return Model != null && _pool.IsPooledObject(Model);
				}
			}

			public void Destroy() {
				if (Model != null) {
					_pool.ReturnToPool(Model);
					Model = null;
				}
			}

			#region Equals and GetHash
			//Keep resharper calm
			public override bool Equals(object obj) {
				if (ReferenceEquals(null, obj)) return false;
				return obj is PooledObject && Equals((PooledObject) obj);
			}

			public bool Equals(PooledObject other) {
				return Equals(Model, other.Model) && Equals(_pool, other._pool);
			}

			public override int GetHashCode() {
				unchecked {
					return ((Model != null ? Model.GetHashCode() : 0)*397) ^ (_pool != null ? _pool.GetHashCode() : 0);
				}
			}
			#endregion
		}

		public class PoolOne {
			readonly PoolManager _pool;
			
			public GameObject Prefab { get; private set; }
			
			internal PoolOne(PoolManager pool, GameObject prefab) {
				_pool = pool;
				Prefab = prefab;
			}

			/// <summary>
			/// A value of 0 or less still grows an empty pool by one, with a warning.
			/// </summary>
			public GameObject GetFromPool(int icreasePoolIfEmpty = 0) {
				return _pool.GetFromPool(Prefab, icreasePoolIfEmpty);
			}

			public void ReturnToPool(GameObject obj, bool setParent = true) {
				_pool.ReturnToPool(obj, setParent);
			}

			public int GetPoolSize() {
				return _pool.GetPoolSize(Prefab);
			}

			/// <summary>
			/// Only positive sizes are applied, and the pool only grows. A size below the current
			/// count changes nothing.
			/// </summary>
			public void SetPoolSize(int size) {
				if (size > 0) _pool.SetPoolMinCount(Prefab, size);
			}

			public void Clear(bool destroySpawnedObjects = true) {
				_pool.Clear(Prefab, destroySpawnedObjects);
			}

			public PooledObject GetPooledObject() {
				return _pool.GetPooledObject(Prefab);
			}

			public PooledObject GetPooledObject(int incsize) {
				return _pool.GetPooledObject(Prefab, incsize);
			}

			public bool IsPooledObject(GameObject obj) {
				return _pool.IsPooledObject(obj);
			}
		}

		readonly Transform _defaultParent;
		/// <summary>
		/// Prefab to its idle, inactive instances.
		/// </summary>
		readonly Dictionary<GameObject, List<GameObject>> _pooledObjects = new Dictionary<GameObject, List<GameObject>>(64);
		/// <summary>
		/// Prefab to the transform its instances live under. A prefab without an entry uses
		/// DefaultParent.
		/// </summary>
		readonly Dictionary<GameObject, Transform> _parents = new Dictionary<GameObject, Transform>(64);
		/// <summary>
		/// Each instance currently handed out, mapped to the prefab it came from.
		/// </summary>
		readonly Dictionary<GameObject, GameObject> _spawnedObjects = new Dictionary<GameObject, GameObject>(64);
		/// <summary>
		/// The object being returned right now. A nested ReturnToPool call for it, triggered while
		/// it is being deactivated or reparented, exits at once instead of adding it twice.
		/// </summary>
		GameObject _returningObj;
		PoolLogger _logger;

		public PoolManager(Transform defaultParent) {
			_defaultParent = defaultParent;
		}

		public bool LoggerEnabled {
			get { return _logger != null; }
			set {
				// Enabling always starts a fresh logger seeded with the current idle counts,
				// discarding earlier statistics.
				if (value) {
					_logger = new PoolLogger();
					foreach (var pair in _pooledObjects) {
						_logger.InitCountObjectsInPool(pair.Key, pair.Value.Count);
					}
				}
				else {
					_logger = null;
				}
			}
		}

		public Transform DefaultParent { get { return _defaultParent; } }

		public PoolOne CreatePool(GameObject prefab, int initialPoolSize = 0, Transform parent = null) {
			SetPoolMinCount(prefab, initialPoolSize, parent);
			return new PoolOne(this, prefab);
		}
		
		/// <summary>
		/// Grows the idle list to at least minPoolSize and never shrinks it. A parent passed here
		/// is remembered for later instances and for reparenting.
		/// </summary>
		public void SetPoolMinCount(GameObject prefab, int minPoolSize, Transform parent = null) {
			if (prefab == null) {
				Debug.LogError("[PoolManager] Null prefab");
				return;
			}
			if (parent != null) _parents[prefab] = parent;
			List<GameObject> pool;
			if (!_pooledObjects.TryGetValue(prefab, out pool)) {
                pool = new List<GameObject>(minPoolSize);
				_pooledObjects.Add(prefab, pool);
			}
			if (pool.Count < minPoolSize) {
				// Parent precedence is the argument, then the remembered parent, then
				// DefaultParent.
				if (parent == null && !_parents.TryGetValue(prefab, out parent)) {
					parent = DefaultParent;
				}
				var autoEffect = prefab.GetComponent<IEffectWithAutoReturn>() != null;
				var oldActive = prefab.activeSelf;
				// Instantiating from an inactive prefab makes the copies start inactive. The
				// prefab's own active state is restored afterwards.
				prefab.SetActive(false);
                if (pool.Capacity < minPoolSize) {
                    pool.Capacity = minPoolSize;
                }
				while (pool.Count < minPoolSize) {
					var effect = Object.Instantiate(prefab);
					// Passing false keeps the prefab's local transform values under the new
					// parent.
					effect.transform.SetParent(parent, false);
					pool.Add(effect);
					if (autoEffect) {
						effect.GetComponent<IEffectWithAutoReturn>().SetParentPool(this);
					}
				}
				prefab.SetActive(oldActive);
				if (_logger != null) _logger.InitCountObjectsInPool(prefab, minPoolSize);
			}
		}

		public int GetPoolSize(GameObject prefab) {
			List<GameObject> pool;
			_pooledObjects.TryGetValue(prefab, out pool);
			return pool != null ? pool.Count : 0;
		}
		
		/// <summary>
		/// Takes from the end of the idle list, dropping entries Unity has already destroyed.
		/// Example: 3 destroyed entries with an increase of 5 removes all three, grows the empty
		/// list to 5, returns the first and leaves 4 idle.
		/// </summary>
		public GameObject GetFromPool(GameObject prefab, int icreasePoolIfEmpty = 0) {
			List<GameObject> objects;
			GameObject obj = null;
			if (_pooledObjects.TryGetValue(prefab, out objects)) {
				var i = objects.Count;
				while (obj == null && i-- > 0) {
					obj = objects[i];
					objects.RemoveAt(i);
				}
			}
			// When nothing usable remains, the pool grows by the increase and the first new entry
			// is taken.
			if (obj == null) {
				if (icreasePoolIfEmpty <= 0) {
					Debug.LogWarning("Pool is empty for prefab " + prefab);
					icreasePoolIfEmpty = 1;
				}
				if (_logger != null)
					_logger.IncreasedObjectsInPool(prefab, icreasePoolIfEmpty);
				SetPoolMinCount(prefab, icreasePoolIfEmpty);
				objects = _pooledObjects[prefab];
				obj = objects[0];
				objects.RemoveAt(0);
			}
			obj.SetActive(true);
			// Add throws if the object is already recorded as spawned.
			_spawnedObjects.Add(obj, prefab);
			if (_logger != null) _logger.UpdateCountObjectsInPool(prefab, objects.Count);
			return obj;
		}

		public void AllChildrenToPool(Transform content, bool resetPool = true, bool checkChildren = false) {
			TailChildrenToPool(content, 0, resetPool, checkChildren);
		}

		/// <summary>
		/// Walks the children from last to first so that returning one does not shift the indices
		/// still to visit. Children before fromIndex are left alone. resetPool is passed on as
		/// reparentToPool and checkChildren as silentOnDestroy.
		/// </summary>
		public void TailChildrenToPool(Transform content, int fromIndex = 0, bool resetPool = true, bool checkChildren = false) {
			var count = content.childCount;
			while (count-- > fromIndex) {
				ReturnToPool(content.GetChild(count).gameObject, resetPool, checkChildren);
			}
		}

		public void ReturnToPool(GameObject obj, bool reparentToPool = false, bool silentOnDestroy = false) {
			// Null objects and the object already being returned are ignored.
			if (obj == null || obj == _returningObj) return;
			GameObject prefab;
			if (_spawnedObjects.TryGetValue(obj, out prefab)) {
				_returningObj = obj;
				var objects = _pooledObjects[prefab];
				objects.Add(obj);
				_spawnedObjects.Remove(obj);
				if (_logger != null) _logger.UpdateCountObjectsInPool(prefab, objects.Count);
				obj.SetActive(false);
				if (reparentToPool) {
					RestoreParent(obj, prefab);
				}
				_returningObj = null;
			} else {
				// Both branches destroy the object; silentOnDestroy only suppresses the error log.
				if (!silentOnDestroy) {
					Debug.LogError("Object not from pool " + Utils.FullName(obj) + (_returningObj != null ? " current returning=" + _returningObj : string.Empty), obj);
					Object.Destroy(obj);
				} else {
					Object.Destroy(obj);
				}
			}
		}

		public void ReturnAllToPool() {
			// Keys are copied first, so the loop does not enumerate the map while objects are
			// deactivated and reparented.
			var spawned = _spawnedObjects.Keys.ToArray();
			var destroyed = 0;
			foreach (var obj in spawned) {
				// Objects Unity has already destroyed compare equal to null. They are dropped and
				// reported in a single error.
				if (obj == null) {
					++destroyed;
				} else {
					GameObject prefab;
					if (_spawnedObjects.TryGetValue(obj, out prefab)) {
						_returningObj = obj;
						var objects = _pooledObjects[prefab];
						objects.Add(obj);
						if (_logger != null) _logger.UpdateCountObjectsInPool(prefab, objects.Count);
						obj.SetActive(false);
						// Unlike ReturnToPool, this always reparents.
						RestoreParent(obj, prefab);
					}
				}
			}
			_spawnedObjects.Clear();
			_returningObj = null;
			if (destroyed > 0) Debug.LogError("Return to pool destroyed objects=" + destroyed);
		}

		public void Clear(bool destroySpawnedObjects = true) {
			// When this is false, spawned objects stay alive but are no longer tracked, so
			// returning them later destroys them.
			if (destroySpawnedObjects) {
				foreach (var obj in _spawnedObjects.Keys) {
					Object.Destroy(obj);
				}
			}
			_spawnedObjects.Clear();

			foreach (var list in _pooledObjects.Values) {
				for (int i = 0; i < list.Count; ++i) {
					Object.Destroy(list[i]);
				}
			}
			// Remembered parents in _parents are kept.
			_pooledObjects.Clear();
		}

		public void Clear(GameObject prefab, bool destroySpawnedObjects) {
			if (destroySpawnedObjects) {
				// Keys are collected first because a Dictionary cannot be modified while it is
				// being enumerated.
				var keys = new List<GameObject>();
				foreach (var pair in _spawnedObjects) {
					if (pair.Value == prefab) {
						keys.Add(pair.Key);
					}
				}
				for (int i = 0; i < keys.Count; ++i) {
					var spawned = keys[i];
					_spawnedObjects.Remove(spawned);
					Object.Destroy(spawned);
				}
			}

			List<GameObject> list;
			if (_pooledObjects.TryGetValue(prefab, out list)) {
				for (int i = 0; i < list.Count; ++i) {
					Object.Destroy(list[i]);
				}
				// The prefab's empty list stays registered, so it still appears in AllPrefabs.
				list.Clear();
			}
		}

		public IEnumerable<GameObject> AllPrefabs() {
			return _pooledObjects.Keys;
		}

		public PooledObject GetPooledObject(GameObject prefab) {
			return new PooledObject(GetFromPool(prefab), this);
		}
		
		public PooledObject GetPooledObject(GameObject prefab, int increment) {
			return new PooledObject(GetFromPool(prefab, increment), this);
		}
		
		public bool IsPooledObject(GameObject obj) {
			return _spawnedObjects.ContainsKey(obj);
		}
		
		public string LoggerStatistics() {
			return _logger == null ? null : _logger.GetStatistics();
		}

		/// <summary>
		/// Calls SetParent only when the parent actually differs.
		/// </summary>
		void RestoreParent(GameObject obj, GameObject prefab) {
			Transform parent;
			if (!_parents.TryGetValue(prefab, out parent)) {
				parent = DefaultParent;
			}
			if (obj.transform.parent != parent) {
				obj.transform.SetParent(parent, false);
			}
		}
	}
}
